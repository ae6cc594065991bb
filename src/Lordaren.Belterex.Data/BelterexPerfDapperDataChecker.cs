using GallaTor.Data;

namespace Lordaren.Belterex.Data;

/// <summary>
/// Vérificateur de la base BELTEREX_PERF.
/// </summary>
public sealed class BelterexPerfDapperDataChecker : BaseDataChecker;
