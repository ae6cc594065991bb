// Tient lieu du framework GallaTor (non publié) : référentiel des départements.
namespace GallaTor.Objets.References;

/// <summary>
/// Un département français, par son code.
/// </summary>
public sealed record Departement(string Code, string Nom)
{
	/// <summary>
	/// Le Bas-Rhin (67).
	/// </summary>
	public static Departement DepartementBasRhin { get; } = new("67", "Bas-Rhin");
}
