// Tient lieu du framework GallaTor (non publié) : worker Dapper d'une base PostgreSQL.
using System.Data;
using Dapper;

namespace GallaTor.Data.PostgreSql;

/// <summary>
/// Worker d'une base PostgreSQL.
/// </summary>
public class PostgreSqlDapperWorker : DapperWorker
{
	/// <summary>
	/// Le format des dates littérales dans les requêtes (ISO).
	/// </summary>
	public string DBDateFormat => "yyyy-MM-dd HH:mm:ss";

	/// <summary>
	/// Exécute la requête et renvoie le lecteur de ses lignes.
	/// </summary>
	public Task<IDataReader> ExecuteReaderAsync(string sql, object? param, IDbTransaction? transaction, CancellationToken cancellationToken = default) =>
		((IDbConnection)Connection).ExecuteReaderAsync(new CommandDefinition(sql, param, transaction, CommandTimeout, cancellationToken: cancellationToken));
}
