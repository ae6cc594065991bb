// Tient lieu du framework GallaTor (non publié) : paramètres d'une copie en masse depuis une requête sur une autre base.
using Microsoft.Data.SqlClient;

namespace GallaTor.Data.SqlServer;

/// <summary>
/// Copie en masse du résultat d'une requête sur la base source dans une table de la base du worker.
/// </summary>
public sealed class SqlServerQueryBulkCopyParams
{
	public DBId SourceDBId { get; set; }
	public string SourceSqlCountCommand { get; set; } = string.Empty;
	public string SourceSqlReaderCommand { get; set; } = string.Empty;
	public string DestinationTableName { get; set; } = string.Empty;
	public int BatchSize { get; set; }
	public int NotifyAfter { get; set; }
	public int TimeOut { get; set; }
	public SqlBulkCopyOptions Options { get; set; }
	public List<SqlBulkCopyColumnMapping>? Mappings { get; set; }
}
