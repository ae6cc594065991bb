using GallaTor.Data.SqlServer;

namespace Lordaren.Legacy.V5.Data;

/// <summary>
/// Worker de la base V5 EDE (ancienne).
/// </summary>
public sealed class EdeOldDapperDataWorker : SqlServerDapperWorker;
