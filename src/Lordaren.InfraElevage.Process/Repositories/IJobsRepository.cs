using Lordaren.InfraElevage.Process.DataModels;
using Lordaren.InfraElevage.Process.StrongIds;

namespace Lordaren.InfraElevage.Process.Repositories;

/// <summary>
/// Dépôt des jobs (table des jobs de la base INFRA_ELEVAGE).
/// </summary>
public interface IJobsRepository
{
	/// <summary>
	/// Les jobs terminés avant la date.
	/// </summary>
	Task<IReadOnlyCollection<Job>> GetAllFinishedJobsAsync(DateTime finishedBefore, CancellationToken cancellationToken = default);

	/// <summary>
	/// Supprime le job ; vrai s'il a été supprimé.
	/// </summary>
	Task<bool> DeleteAsync(JobId id, CancellationToken cancellationToken = default);

	/// <summary>
	/// Le job, <see langword="null"/> s'il n'existe pas.
	/// </summary>
	Task<Job?> GetByIdAsync(JobId id, CancellationToken cancellationToken = default);
}
