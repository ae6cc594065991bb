namespace Lordaren.Core.StrongIds;

/// <summary>
/// Identifiant d'un tiers : le numéro de cheptel ou de détenteur, sans « FR ».
/// </summary>
public readonly record struct TiersId(string TId)
{
	/// <summary>
	/// Le tiers d'un numéro.
	/// </summary>
	public static explicit operator TiersId(string id) => new(id);

	/// <inheritdoc />
	public override string ToString() => TId;
}
