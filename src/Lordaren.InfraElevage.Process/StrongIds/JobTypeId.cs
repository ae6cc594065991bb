namespace Lordaren.InfraElevage.Process.StrongIds;

/// <summary>
/// Identifiant d'un type de job.
/// </summary>
public readonly record struct JobTypeId(int JtId)
{
	/// <inheritdoc />
	public override string ToString() => JtId.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
