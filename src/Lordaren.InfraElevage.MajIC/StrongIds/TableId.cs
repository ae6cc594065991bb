namespace Lordaren.InfraElevage.MajIC.StrongIds;

/// <summary>
/// Identifiant d'une table MajIC.
/// </summary>
public readonly record struct TableId(int TId)
{
	/// <inheritdoc />
	public override string ToString() => TId.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
