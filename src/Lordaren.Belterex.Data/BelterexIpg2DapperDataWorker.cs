using GallaTor.Data.SqlServer;

namespace Lordaren.Belterex.Data;

/// <summary>
/// Worker de la base BELTEREX_IPG2.
/// </summary>
public sealed class BelterexIpg2DapperDataWorker : SqlServerDapperWorker;
