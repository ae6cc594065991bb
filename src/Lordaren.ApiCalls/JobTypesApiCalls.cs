using GallaTor.Net.Http;
using Lordaren.InfraElevage.Process.DTOs;
using Lordaren.InfraElevage.Process.StrongIds;

namespace Lordaren.ApiCalls;

/// <summary>
/// Appels sur les types de jobs.
/// </summary>
public sealed class JobTypesApiCalls
{
	/// <summary>
	/// Crée le type de job, ou le met à jour s'il existe.
	/// </summary>
	public ApiRequest<JobTypeRequest, JobTypeResponse> CreateOrUpdate(JobTypeId id, JobTypeRequest request) =>
		new(HttpMethod.Put, $"process/job-types/{id.JtId}", request);
}
