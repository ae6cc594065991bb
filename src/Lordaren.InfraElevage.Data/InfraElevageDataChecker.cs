using GallaTor.Data;

namespace Lordaren.InfraElevage.Data;

/// <summary>
/// Vérificateur de la base INFRA_ELEVAGE.
/// </summary>
public sealed class InfraElevageDataChecker : BaseDataChecker;
