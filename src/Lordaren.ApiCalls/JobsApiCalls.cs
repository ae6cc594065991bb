using System.Globalization;
using GallaTor.Net.Http;
using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.DTOs;
using Lordaren.InfraElevage.Process.StrongIds;

namespace Lordaren.ApiCalls;

/// <summary>
/// Appels sur les jobs.
/// </summary>
public sealed class JobsApiCalls
{
	/// <summary>
	/// Crée un job (non démarré).
	/// </summary>
	public ApiRequest<JobRequest, JobResponse> Create(JobRequest request) => new(HttpMethod.Post, "process/jobs", request);

	/// <summary>
	/// Les jobs d'un statut créés depuis une date, par priorité puis par date de création.
	/// </summary>
	public ApiRequest<JobResponse> SearchJobsFromStatus(JobStatus status, DateTime from) =>
		new(HttpMethod.Get, $"process/jobs?status={status}&from={from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}");

	/// <summary>
	/// Les jobs démarrés et non terminés par un autre JobRunner que <paramref name="runnerId"/>.
	/// </summary>
	public ApiRequest<JobResponse> GetAllStale(JobRunnerId runnerId) => new(HttpMethod.Get, $"process/jobs/stale?runnerId={runnerId.JrId}");

	/// <summary>
	/// Démarre le job pour le JobRunner <paramref name="runnerId"/>.
	/// </summary>
	public ApiRequest<JobResponse> StartJob(JobId id, JobRunnerId runnerId) => new(HttpMethod.Post, $"process/jobs/{id.JId}/start?runnerId={runnerId.JrId}");

	/// <summary>
	/// La vue du job.
	/// </summary>
	public ApiRequest<JobViewResponse> GetViewById(JobId id) => new(HttpMethod.Get, $"process/jobs/{id.JId}/view");

	/// <summary>
	/// Termine le job avec son résultat.
	/// </summary>
	public ApiRequest<JobFinishRequest, JobResponse> FinishJob(JobId id, JobFinishRequest request) =>
		new(HttpMethod.Post, $"process/jobs/{id.JId}/finish", request);
}
