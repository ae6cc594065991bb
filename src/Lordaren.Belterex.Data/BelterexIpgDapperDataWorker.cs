using GallaTor.Data.SqlServer;

namespace Lordaren.Belterex.Data;

/// <summary>
/// Worker de la base BELTEREX_IPG.
/// </summary>
public sealed class BelterexIpgDapperDataWorker : SqlServerDapperWorker;
