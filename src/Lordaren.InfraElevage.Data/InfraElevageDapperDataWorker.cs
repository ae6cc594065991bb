using GallaTor.Data.SqlServer;

namespace Lordaren.InfraElevage.Data;

/// <summary>
/// Worker de la base INFRA_ELEVAGE.
/// </summary>
public sealed class InfraElevageDapperDataWorker : SqlServerDapperWorker;
