namespace Lordaren.InfraElevage.Process.StrongIds;

/// <summary>
/// Identifiant d'une instance du JobRunner.
/// </summary>
public readonly record struct JobRunnerId(Guid JrId)
{
	/// <inheritdoc />
	public override string ToString() => JrId.ToString();
}
