namespace Lordaren.InfraElevage.MajIC.StrongIds;

/// <summary>
/// Identifiant d'un élément MajIC.
/// </summary>
public readonly record struct ElementId(int EId)
{
	/// <inheritdoc />
	public override string ToString() => EId.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
