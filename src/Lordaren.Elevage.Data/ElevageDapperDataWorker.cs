using GallaTor.Data.SqlServer;

namespace Lordaren.Elevage.Data;

/// <summary>
/// Worker de la base ELEVAGE.
/// </summary>
public sealed class ElevageDapperDataWorker : SqlServerDapperWorker;
