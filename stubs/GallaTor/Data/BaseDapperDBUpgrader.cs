// Tient lieu du framework GallaTor (non publié) : upgrader d'une base par scripts SQL versionnés.
namespace GallaTor.Data;

/// <summary>
/// Upgrader d'une base : fait passer ses scripts en attente, de la version courante à la sienne.
/// </summary>
public abstract class BaseDapperDBUpgrader(VersionDbDictionary dic, IServiceProvider serviceProvider, DBId dbId) : IDapperDBUpgrader
{
	/// <inheritdoc />
	public DBId DbId { get; } = dbId;

	/// <summary>
	/// Les versions courantes des bases.
	/// </summary>
	protected VersionDbDictionary Versions { get; } = dic;

	/// <summary>
	/// Le fournisseur de services.
	/// </summary>
	protected IServiceProvider ServiceProvider { get; } = serviceProvider;
}
