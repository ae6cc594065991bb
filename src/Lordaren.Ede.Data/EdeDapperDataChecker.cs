using GallaTor.Data;

namespace Lordaren.Ede.Data;

/// <summary>
/// Vérificateur de la base EDE.
/// </summary>
public sealed class EdeDapperDataChecker : BaseDataChecker;
