namespace Lordaren.InfraElevage.MajIC.StrongIds;

/// <summary>
/// Identifiant d'un programme MajIC.
/// </summary>
public readonly record struct ProgrammeId(string PId)
{
	/// <inheritdoc />
	public override string ToString() => PId;
}
