using GallaTor.Data.SqlServer;

namespace Lordaren.Legacy.V5.Data;

/// <summary>
/// Worker de la base V5 INTER_SERVICES (ancienne).
/// </summary>
public sealed class InterServicesOldDapperDataWorker : SqlServerDapperWorker;
