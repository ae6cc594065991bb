using GallaTor.Data.SqlServer;

namespace Lordaren.InterServices.Data;

/// <summary>
/// Worker de la base INTER_SERVICES.
/// </summary>
public sealed class InterServicesDapperDataWorker : SqlServerDapperWorker;
