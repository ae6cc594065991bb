namespace Lordaren.ReloadProcess.Infocentre;

/// <summary>
/// Bilan d'un rechargement de l'infocentre.
/// </summary>
public sealed class BilanMajInfocentre
{
	/// <summary>
	/// Nombre d'éléments rechargés.
	/// </summary>
	public int NombreElementsTraites { get; set; }

	/// <summary>
	/// Nombre d'éléments en erreur.
	/// </summary>
	public int NombreErreur { get; set; }
}
