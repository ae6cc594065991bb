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
}
