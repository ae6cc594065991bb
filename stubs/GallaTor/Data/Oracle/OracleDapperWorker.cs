// Tient lieu du framework GallaTor (non publié) : worker d'une base Oracle. Aucune base Oracle n'est servie ici :
// le worker s'enregistre seulement, il n'ouvre aucune connexion.
namespace GallaTor.Data.Oracle;

/// <summary>
/// Worker d'une base Oracle (enregistrement seul).
/// </summary>
public class OracleDapperWorker : DapperWorker
{
	/// <inheritdoc />
	public override void Dispose()
	{
	}
}
