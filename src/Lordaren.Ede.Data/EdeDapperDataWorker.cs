using GallaTor.Data.SqlServer;

namespace Lordaren.Ede.Data;

/// <summary>
/// Worker de la base EDE.
/// </summary>
public sealed class EdeDapperDataWorker : SqlServerDapperWorker;
