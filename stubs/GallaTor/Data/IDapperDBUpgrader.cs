// Tient lieu du framework GallaTor (non publié) : mise à niveau du schéma d'une base.
namespace GallaTor.Data;

/// <summary>
/// Met une base de données à la version que porte l'upgrader.
/// </summary>
public interface IDapperDBUpgrader
{
	/// <summary>
	/// La base mise à niveau.
	/// </summary>
	DBId DbId { get; }

	/// <summary>
	/// La version que porte l'upgrader (0 s'il n'a aucun script).
	/// </summary>
	int Version { get; }

	/// <summary>
	/// Fait passer les scripts en attente dans une transaction et enregistre la nouvelle version ;
	/// faux si la base était à jour.
	/// </summary>
	Task<bool> UpgradeAsync(CancellationToken cancellationToken = default);
}
