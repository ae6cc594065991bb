using GallaTor.Data.SqlServer;

namespace Lordaren.Belterex.Data;

/// <summary>
/// Worker de la base BELTEREX_PERF.
/// </summary>
public sealed class BelterexPerfDapperDataWorker : SqlServerDapperWorker;
