// Tient lieu du framework GallaTor (non publié) : migration des bases de données de l'application.
using Dapper;
using GallaTor.Data.Migration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GallaTor.Data;

/// <summary>
/// Migre les bases de données : lit leur version, puis fait passer chaque upgrader dans l'ordre de la file.
/// </summary>
public abstract class BaseDBMigrator(IServiceProvider serviceProvider)
{
	/// <summary>
	/// Le fournisseur de services.
	/// </summary>
	protected IServiceProvider ServiceProvider { get; } = serviceProvider;

	/// <summary>
	/// Lance la migration : <see cref="MigrationResult.CouldntMigrate"/> si une base du dictionnaire ne répond pas,
	/// sinon les upgraders passent dans l'ordre et le premier en échec arrête la migration.
	/// </summary>
	public MigrationResult Migrate() => MigrateAsync().GetAwaiter().GetResult();

	/// <summary>
	/// La file des upgraders, dans l'ordre d'exécution.
	/// </summary>
	protected abstract Queue<IDapperDBUpgrader> FillDBQueue(VersionDbDictionary dic, IServiceProvider serviceProvider);

	/// <summary>
	/// Les bases à migrer et leur version courante.
	/// </summary>
	protected abstract VersionDbDictionary BuildDBVersionDictionary();

	/// <summary>
	/// Ajoute une base au dictionnaire, avec sa version courante, lue dans la base (0 si elle n'en a pas encore).
	/// </summary>
	protected void AddDatabaseToDict(DBId dbId, VersionDbDictionary dic)
	{
		ArgumentNullException.ThrowIfNull(dic);
		var store = ServiceProvider.GetRequiredService<IDbStore>();
		using var worker = store.NewSelectOnlyWorker<DapperWorker>(dbId);
		if (store.GetChecker(dbId)?.Check(worker) == false)
		{
			throw new InvalidOperationException($"La base de données '{dbId}' ne répond pas.");
		}
		var hasVersion = worker.Connection.ExecuteScalar<bool>($"SELECT to_regclass('{BaseDapperDBUpgrader.VersionTable}') IS NOT NULL;");
		dic[dbId] = hasVersion ? worker.Connection.ExecuteScalar<int?>($"SELECT max(Version) FROM {BaseDapperDBUpgrader.VersionTable};") ?? 0 : 0;
	}

	private async Task<MigrationResult> MigrateAsync()
	{
		var logger = ServiceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType().Name);
		VersionDbDictionary dic;
		try
		{
			dic = BuildDBVersionDictionary();
		}
		catch (Exception ex)
		{
			logger.LogError(ex, "DBMigration => Les versions des bases n'ont pas pu être lues : aucune base n'est migrée.");
			return MigrationResult.CouldntMigrate;
		}

		var result = MigrationResult.NoNeed;
		foreach (var upgrader in FillDBQueue(dic, ServiceProvider))
		{
			var from = dic.GetValueOrDefault(upgrader.DbId);
			try
			{
				if (await upgrader.UpgradeAsync())
				{
					logger.LogInformation("DBMigration => Base '{DbId}' migrée de la version {From} à la version {To}.", upgrader.DbId, from, upgrader.Version);
					result = MigrationResult.Done;
				}
				else
				{
					logger.LogInformation("DBMigration => Base '{DbId}' à jour (version {Version}).", upgrader.DbId, from);
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "DBMigration => La migration de la base '{DbId}' depuis la version {From} a échoué.", upgrader.DbId, from);
				return MigrationResult.OneErrorOccured;
			}
		}
		return result;
	}
}
