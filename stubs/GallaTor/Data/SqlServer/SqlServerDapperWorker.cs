// Tient lieu du framework GallaTor (non publié) : worker Dapper d'une base SQL Server, servie ici par PostgreSQL.
// Il accepte le T-SQL que le projet envoie et que PostgreSQL n'a pas : « EXEC nom @p='v', …; » et
// CommandType.StoredProcedure passent en CALL, le compactage en VACUUM, les copies en masse en COPY.
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Dapper;
using GallaTor.Monitoring;
using Npgsql;

namespace GallaTor.Data.SqlServer;

/// <summary>
/// Worker d'une base SQL Server.
/// </summary>
public partial class SqlServerDapperWorker : DapperWorker
{
	private NpgsqlTransaction? _transaction;
	private Guid _transactionId;

	/// <summary>
	/// La transaction en cours, <see langword="null"/> si aucune.
	/// </summary>
	public IDbTransaction? Transaction => _transaction;

	/// <summary>
	/// Vrai si une transaction est en cours.
	/// </summary>
	public bool IsTransactionRunning => _transaction is not null;

	/// <summary>
	/// Le format des dates littérales dans les requêtes (serveur français : la base lit le jour en premier).
	/// </summary>
	public string DBDateFormat => "dd/MM/yyyy HH:mm:ss";

	/// <summary>
	/// Ouvre une transaction ; son identifiant la valide ou l'annule.
	/// </summary>
	public Guid BeginTransaction()
	{
		if (_transaction is not null)
		{
			throw new InvalidOperationException($"Une transaction est déjà en cours sur la base '{DbId}'.");
		}
		_transaction = Connection.BeginTransaction();
		_transactionId = Guid.NewGuid();
		return _transactionId;
	}

	/// <summary>
	/// Valide la transaction en cours.
	/// </summary>
	public void CommitTransaction(Guid transactionId, TickProgress? progress = null) => EndTransaction(transactionId, progress, true);

	/// <summary>
	/// Annule la transaction en cours ; sans effet si elle est déjà terminée.
	/// </summary>
	public void RollbackTransaction(Guid transactionId, TickProgress? progress = null) => EndTransaction(transactionId, progress, false);

	/// <summary>
	/// Exécute la commande ; renvoie le nombre de lignes touchées.
	/// </summary>
	public Task<int> ExecuteAsync(string sql, object? param = null, CommandType? commandType = null, CancellationToken cancellationToken = default) =>
		Connection.ExecuteAsync(new CommandDefinition(ToPostgreSql(sql, param, commandType), param, _transaction, CommandTimeout, cancellationToken: cancellationToken));

	/// <summary>
	/// Exécute la commande ; renvoie le nombre de lignes touchées.
	/// </summary>
	public Task<int> ExecuteAsync(CommandDefinition command) =>
		Connection.ExecuteAsync(new CommandDefinition(ToPostgreSql(command.CommandText, command.Parameters, command.CommandType), command.Parameters,
			_transaction, command.CommandTimeout ?? CommandTimeout, CommandType.Text, command.Flags, command.CancellationToken));

	/// <summary>
	/// Exécute la requête ; renvoie la première colonne de sa première ligne.
	/// </summary>
	public Task<T?> ExecuteScalarAsync<T>(string sql, object? param = null, CancellationToken cancellationToken = default) =>
		Connection.ExecuteScalarAsync<T>(new CommandDefinition(ToPostgreSql(sql, param, null), param, _transaction, CommandTimeout, cancellationToken: cancellationToken));

	/// <summary>
	/// Exécute la requête ; renvoie ses lignes.
	/// </summary>
	public Task<IEnumerable<T>> QueryAsync<T>(string sql, object? param = null, CancellationToken cancellationToken = default) =>
		Connection.QueryAsync<T>(new CommandDefinition(ToPostgreSql(sql, param, null), param, _transaction, CommandTimeout, cancellationToken: cancellationToken));

	/// <summary>
	/// Une table vide qui a les colonnes de la table de la base.
	/// </summary>
	public DataTable GetEmptyDataTableFrom(string tableName)
	{
		using var reader = Connection.ExecuteReader($"SELECT * FROM {tableName} WHERE false;", transaction: _transaction);
		var table = new DataTable(tableName);
		table.Load(reader);
		foreach (DataColumn column in table.Columns) column.ReadOnly = false;
		return table;
	}

	/// <summary>
	/// Insère les lignes de la <see cref="DataTable"/> dans la table de destination (colonnes de même nom) ; renvoie leur nombre.
	/// </summary>
	public long BulkCopy(SqlServerDataTableBulkCopyParams parameters)
	{
		ArgumentNullException.ThrowIfNull(parameters);
		var columns = parameters.SourceTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName);
		using var writer = Connection.BeginTextImport(CopyCommand(parameters.DestinationTableName, columns));
		foreach (DataRow row in parameters.SourceTable.Rows)
		{
			writer.Write(CopyLine(row.ItemArray));
		}
		return parameters.SourceTable.Rows.Count;
	}

	/// <summary>
	/// Copie les lignes de la requête lue sur la base source dans la table de destination, selon les correspondances de
	/// colonnes (toutes les colonnes, de même nom, s'il n'y en a pas) ; renvoie le nombre de lignes copiées.
	/// </summary>
	public async Task<long> BulkCopyAsync(SqlServerQueryBulkCopyParams parameters, TickProgress? progress = null, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(parameters);
		using var source = Store.NewSelectOnlyWorker<DapperWorker>(parameters.SourceDBId);
		using var reader = await source.Connection.ExecuteReaderAsync(
			new CommandDefinition(parameters.SourceSqlReaderCommand, commandTimeout: parameters.TimeOut, cancellationToken: cancellationToken));
		var columns = parameters.Mappings?.Select(m => (Source: reader.GetOrdinal(m.SourceColumn), Destination: m.DestinationColumn)).ToList()
			?? Enumerable.Range(0, reader.FieldCount).Select(i => (Source: i, Destination: reader.GetName(i))).ToList();
		long count = 0;
		await using (var writer = await Connection.BeginTextImportAsync(CopyCommand(parameters.DestinationTableName, columns.Select(c => c.Destination)), cancellationToken))
		{
			while (await reader.ReadAsync(cancellationToken))
			{
				await writer.WriteAsync(CopyLine(columns.Select(c => reader.GetValue(c.Source))));
				if (++count % Math.Max(parameters.NotifyAfter, 1) == 0)
				{
					progress?.Report();
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Compacte la base (VACUUM, hors transaction).
	/// </summary>
	public void CompactDatabase(DatabaseShrinkMode mode, int timeout) => Connection.Execute(VacuumCommand(mode), commandTimeout: timeout);

	/// <summary>
	/// Compacte la base (VACUUM, hors transaction).
	/// </summary>
	public async Task CompactDatabaseAsync(DatabaseShrinkMode mode, int timeout, TickProgress? progress = null, CancellationToken cancellationToken = default)
	{
		progress?.Report();
		await Connection.ExecuteAsync(new CommandDefinition(VacuumCommand(mode), commandTimeout: timeout, cancellationToken: cancellationToken));
		progress?.Report();
	}

	/// <inheritdoc />
	public override void Dispose()
	{
		_transaction?.Dispose();
		_transaction = null;
		base.Dispose();
	}

	private void EndTransaction(Guid transactionId, TickProgress? progress, bool commit)
	{
		if (transactionId != _transactionId)
		{
			throw new InvalidOperationException($"La transaction '{transactionId}' n'est pas celle de la base '{DbId}'.");
		}
		if (_transaction is null)
		{
			if (commit)
			{
				throw new InvalidOperationException($"La transaction '{transactionId}' de la base '{DbId}' est déjà terminée.");
			}
			return;
		}
		progress?.Report();
		try
		{
			if (commit)
			{
				_transaction.Commit();
			}
			else
			{
				_transaction.Rollback();
			}
		}
		finally
		{
			_transaction.Dispose();
			_transaction = null;
		}
	}

	private static string ToPostgreSql(string sql, object? param, CommandType? commandType)
	{
		if (commandType == CommandType.StoredProcedure)
		{
			var args = param?.GetType().GetProperties().Select(p => $"{p.Name} => @{p.Name}") ?? [];
			return $"CALL {sql}({string.Join(", ", args)});";
		}
		var exec = ExecRegex().Match(sql);
		return exec.Success ? $"CALL {exec.Groups[1].Value}({NamedArgRegex().Replace(exec.Groups[2].Value, "$1 => ")});" : sql;
	}

	private static string VacuumCommand(DatabaseShrinkMode mode) => mode == DatabaseShrinkMode.FullCompact ? "VACUUM FULL;" : "VACUUM;";

	private static string CopyCommand(string tableName, IEnumerable<string> columns) => $"COPY {tableName} ({string.Join(", ", columns)}) FROM STDIN;";

	private static string CopyLine(IEnumerable<object?> values) => string.Join('\t', values.Select(v => v switch
	{
		null or DBNull => @"\N",
		DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture),
		DateOnly d => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
		_ => Convert.ToString(v, CultureInfo.InvariantCulture)!.Replace(@"\", @"\\").Replace("\t", @"\t").Replace("\n", @"\n").Replace("\r", @"\r"),
	})) + "\n";

	[GeneratedRegex(@"^\s*EXEC\s+([\w.]+)\s*(.*?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
	private static partial Regex ExecRegex();

	[GeneratedRegex(@"@(\w+)\s*=\s*")]
	private static partial Regex NamedArgRegex();
}
