using Lordaren.InfraElevage.Process.StrongIds;

namespace Lordaren.InfraElevage.Process.DataModels;

/// <summary>
/// Type de job : identifiant, priorité, nom et description.
/// </summary>
public sealed record JobType(JobTypeId Id, int Priority, string Name, string Description)
{
	/// <summary>
	/// Crée un type de job.
	/// </summary>
	public static JobType Create(JobTypeId id, int priority, string name, string description) => new(id, priority, name, description);
}
