// Tient lieu du framework GallaTor (non publié) : worker Dapper d'une base SQL Server, servie ici par PostgreSQL.
using System.Data;
using Dapper;
using GallaTor.Monitoring;

namespace GallaTor.Data.SqlServer;

/// <summary>
/// Worker d'une base SQL Server.
/// </summary>
public class SqlServerDapperWorker : DapperWorker
{
	public IDbTransaction? Transaction => throw new NotImplementedException();

	public bool IsTransactionRunning => throw new NotImplementedException();

	public string DBDateFormat => throw new NotImplementedException();

	public Guid BeginTransaction() => throw new NotImplementedException();

	public void CommitTransaction(Guid transactionId, TickProgress? progress = null) => throw new NotImplementedException();

	public void RollbackTransaction(Guid transactionId, TickProgress? progress = null) => throw new NotImplementedException();

	public Task<int> ExecuteAsync(string sql, object? param = null, CommandType? commandType = null, CancellationToken cancellationToken = default) => throw new NotImplementedException();

	public Task<int> ExecuteAsync(CommandDefinition command) => throw new NotImplementedException();

	public Task<T?> ExecuteScalarAsync<T>(string sql, object? param = null, CancellationToken cancellationToken = default) => throw new NotImplementedException();

	public DataTable GetEmptyDataTableFrom(string tableName) => throw new NotImplementedException();

	public long BulkCopy(SqlServerDataTableBulkCopyParams parameters) => throw new NotImplementedException();

	public Task<long> BulkCopyAsync(SqlServerQueryBulkCopyParams parameters, TickProgress? progress = null, CancellationToken cancellationToken = default) => throw new NotImplementedException();

	public void CompactDatabase(DatabaseShrinkMode mode, int timeout) => throw new NotImplementedException();

	public Task CompactDatabaseAsync(DatabaseShrinkMode mode, int timeout, TickProgress? progress = null, CancellationToken cancellationToken = default) => throw new NotImplementedException();

	/// <inheritdoc />
	public override void Dispose()
	{
	}
}
