// Tient lieu du framework GallaTor (non publié) : magasin des bases de données de l'application.
using Microsoft.Extensions.Logging;

namespace GallaTor.Data;

/// <summary>
/// Implémentation de <see cref="IDbStore"/> : un enregistrement par base.
/// </summary>
public sealed class DbStore(ILoggerFactory loggerFactory) : IDbStore
{
	private readonly ILogger _logger = loggerFactory.CreateLogger("DbStore");
	private readonly Dictionary<DBId, (Type Worker, DbConnectionString ConnectionString, BaseDataChecker? Checker)> _databases = [];

	/// <inheritdoc />
	public void RegisterDB<TWorker, TChecker>(DBId dbId, DbConnectionString connectionString, object? options = null)
		where TWorker : DapperWorker, new()
		where TChecker : BaseDataChecker, new() =>
		Register(dbId, typeof(TWorker), connectionString, new TChecker());

	/// <inheritdoc />
	public void RegisterDB<TWorker>(DBId dbId, DbConnectionString connectionString)
		where TWorker : DapperWorker, new() =>
		Register(dbId, typeof(TWorker), connectionString, null);

	/// <inheritdoc />
	public BaseDataChecker? GetChecker(DBId dbId) => Get(dbId).Checker;

	/// <inheritdoc />
	public T NewWorker<T>(DBId dbId, int commandTimeout = 30) where T : DapperWorker => Create<T>(dbId, commandTimeout);

	/// <inheritdoc />
	public T NewSelectOnlyWorker<T>(DBId dbId) where T : DapperWorker => Create<T>(dbId, 30);

	private void Register(DBId dbId, Type worker, DbConnectionString connectionString, BaseDataChecker? checker)
	{
		_databases[dbId] = (worker, connectionString, checker);
		_logger.LogInformation("DbStore => Base '{DbId}' enregistrée (worker '{Worker}').", dbId, worker.Name);
	}

	private (Type Worker, DbConnectionString ConnectionString, BaseDataChecker? Checker) Get(DBId dbId) =>
		_databases.TryGetValue(dbId, out var registration)
			? registration
			: throw new InvalidOperationException($"La base de données '{dbId}' n'est pas enregistrée.");

	private T Create<T>(DBId dbId, int commandTimeout) where T : DapperWorker
	{
		var registration = Get(dbId);
		var worker = (DapperWorker)Activator.CreateInstance(registration.Worker)!;
		worker.Initialize(this, dbId, registration.ConnectionString, commandTimeout);
		return worker as T ?? throw new InvalidOperationException($"Le worker de la base '{dbId}' ({registration.Worker.Name}) n'est pas un {typeof(T).Name}.");
	}
}
