using GallaTor.Data.PostgreSql;

namespace Lordaren.ReloadProcess.Octagri.Data;

/// <summary>
/// Worker de la base OCTAGRI (CRM, PostgreSQL).
/// </summary>
public sealed class OctagriProdDapperDataWorker : PostgreSqlDapperWorker;
