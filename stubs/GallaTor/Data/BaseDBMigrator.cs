// Tient lieu du framework GallaTor (non publié) : migration des bases de données de l'application.
using GallaTor.Data.Migration;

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
	/// Lance la migration.
	/// </summary>
	public MigrationResult Migrate() => throw new NotImplementedException();

	/// <summary>
	/// La file des upgraders, dans l'ordre d'exécution.
	/// </summary>
	protected abstract Queue<IDapperDBUpgrader> FillDBQueue(VersionDbDictionary dic, IServiceProvider serviceProvider);

	/// <summary>
	/// Les bases à migrer et leur version courante.
	/// </summary>
	protected abstract VersionDbDictionary BuildDBVersionDictionary();

	/// <summary>
	/// Ajoute une base au dictionnaire, avec sa version courante.
	/// </summary>
	protected void AddDatabaseToDict(DBId dbId, VersionDbDictionary dic) => throw new NotImplementedException();
}
