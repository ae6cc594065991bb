/*
 * Contract for a job: it reports its JobType and runs a given Job within a caller-supplied service
 * scope, producing a JobResult.
 */
using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.DataModels;
using Microsoft.Extensions.DependencyInjection;

namespace Lordaren.JobProcessing;

public interface IJobDefinition
{
    JobType JobType { get; }

    Task<JobResult> RunJobAsync(Job job, IServiceScope scope, CancellationToken cancellationToken);
}
