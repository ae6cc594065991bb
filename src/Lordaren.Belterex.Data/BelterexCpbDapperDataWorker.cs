using GallaTor.Data.SqlServer;

namespace Lordaren.Belterex.Data;

/// <summary>
/// Worker de la base BELTEREX_CPB.
/// </summary>
public sealed class BelterexCpbDapperDataWorker : SqlServerDapperWorker;
