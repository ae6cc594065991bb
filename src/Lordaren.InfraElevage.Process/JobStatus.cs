namespace Lordaren.InfraElevage.Process;

/// <summary>
/// Statut d'un job.
/// </summary>
public enum JobStatus
{
	NotStarted = 0,
	Started = 1,
	Finished = 2,
}
