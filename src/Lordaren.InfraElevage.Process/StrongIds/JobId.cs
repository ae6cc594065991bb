namespace Lordaren.InfraElevage.Process.StrongIds;

/// <summary>
/// Identifiant d'un job.
/// </summary>
public readonly record struct JobId(Guid JId)
{
	/// <inheritdoc />
	public override string ToString() => JId.ToString();
}
