// Tient lieu du framework GallaTor (non publié) : identifiant fort d'un utilisateur.
namespace GallaTor.Domain.Authorization.StrongIds;

/// <summary>
/// Identifiant d'un utilisateur.
/// </summary>
public readonly record struct UserId(Guid UId)
{
	/// <inheritdoc />
	public override string ToString() => UId.ToString();
}
