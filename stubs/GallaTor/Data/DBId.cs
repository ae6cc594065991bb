// Tient lieu du framework GallaTor (non publié) : identifiant d'une base de données enregistrée.
namespace GallaTor.Data;

/// <summary>
/// Identifiant d'une base de données du magasin <see cref="IDbStore"/>.
/// </summary>
public readonly record struct DBId(string Name)
{
	/// <inheritdoc />
	public override string ToString() => Name;
}
