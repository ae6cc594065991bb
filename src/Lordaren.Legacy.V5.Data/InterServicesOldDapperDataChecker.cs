using GallaTor.Data;

namespace Lordaren.Legacy.V5.Data;

/// <summary>
/// Vérificateur de la base V5 INTER_SERVICES (ancienne).
/// </summary>
public sealed class InterServicesOldDapperDataChecker : BaseDataChecker;
