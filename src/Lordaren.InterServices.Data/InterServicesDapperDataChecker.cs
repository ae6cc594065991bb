using GallaTor.Data;

namespace Lordaren.InterServices.Data;

/// <summary>
/// Vérificateur de la base INTER_SERVICES.
/// </summary>
public sealed class InterServicesDapperDataChecker : BaseDataChecker;
