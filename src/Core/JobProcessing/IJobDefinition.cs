#pragma warning disable CS1591
#nullable enable

using System.Buffers;
using System.Threading;
using System.Threading.Tasks;

using GallaTor.Domain.Authorization.StrongIds;
using GallaTor.Monitoring;

using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.DataModels;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Lordaren.InfraElevage.JobProcessing;

/// <summary>
/// Contract for one kind of job: JobType says which kind it handles, and RunJobAsync gets its
/// service scope from the caller, so the caller, not the definition, owns that scope's lifetime.
/// </summary>
public interface IJobDefinition
{
	/// <summary>
	/// La définition du type de job.
	/// </summary>
	public JobType JobType { get; }

	/// <summary>
	/// Exécute un job.
	/// </summary>
	/// <param name="job">Le traitement à exécuter.</param>
	/// <param name="scope">La scope de l'exécution.</param>
	/// <param name="progress">Information d'avancement du traitement.</param>
	/// <param name="cancellationToken">Jeton d'annulation de l'appel.</param>
	/// <returns>Une tâche.</returns>
	public Task<JobResult> RunJobAsync(Job job,
		IServiceScope scope,
		TickProgress progress,
		CancellationToken cancellationToken);
}
