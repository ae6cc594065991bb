// Tient lieu du framework GallaTor (non publié) : worker Dapper d'une base PostgreSQL.
using System.Data;

namespace GallaTor.Data.PostgreSql;

/// <summary>
/// Worker d'une base PostgreSQL.
/// </summary>
public class PostgreSqlDapperWorker : DapperWorker
{
	public string DBDateFormat => throw new NotImplementedException();

	public Task<IDataReader> ExecuteReaderAsync(string sql, object? param, IDbTransaction? transaction, CancellationToken cancellationToken = default) => throw new NotImplementedException();

	/// <inheritdoc />
	public override void Dispose()
	{
	}
}
