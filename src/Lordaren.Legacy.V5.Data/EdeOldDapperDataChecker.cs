using GallaTor.Data;

namespace Lordaren.Legacy.V5.Data;

/// <summary>
/// Vérificateur de la base V5 EDE (ancienne).
/// </summary>
public sealed class EdeOldDapperDataChecker : BaseDataChecker;
