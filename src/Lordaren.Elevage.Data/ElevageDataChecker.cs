using GallaTor.Data;

namespace Lordaren.Elevage.Data;

/// <summary>
/// Vérificateur de la base ELEVAGE.
/// </summary>
public sealed class ElevageDataChecker : BaseDataChecker;
