// Tient lieu du framework GallaTor (non publié) : paramètres d'une copie en masse depuis une DataTable.
using System.Data;
using Microsoft.Data.SqlClient;

namespace GallaTor.Data.SqlServer;

/// <summary>
/// Copie en masse des lignes d'une <see cref="DataTable"/> dans une table.
/// </summary>
public sealed class SqlServerDataTableBulkCopyParams
{
	public DataTable SourceTable { get; set; } = null!;
	public string DestinationTableName { get; set; } = string.Empty;
	public int BatchSize { get; set; }
	public int NotifyAfter { get; set; }
	public int TimeOut { get; set; }
	public SqlBulkCopyOptions Options { get; set; }
}
