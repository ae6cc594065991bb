using GallaTor.Data.Oracle;

namespace Lordaren.ReloadProcess.Muse.Data;

/// <summary>
/// Worker de la base comptable MUSE (Oracle).
/// </summary>
public sealed class ComptaMuseDapperDataWorker : OracleDapperWorker;
