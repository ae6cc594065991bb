/*
 * Job type 102 runs the OCTAGRI reload in ReloadTotal mode, which the job description says fetches
 * every table completely. It ignores its options, the user id and the progress object, and
 * delegates to the shared helper, which turns success, failure, cancellation or errors into a
 * JobResult.
 */
using Lordaren.InfraElevage.JobProcessing;
using GallaTor.Monitoring;
using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.DataModels;
using Lordaren.InfraElevage.Process.StrongIds;
using Lordaren.ReloadProcess.Octagri;
using GallaTor.Domain.Authorization.StrongIds;
using Microsoft.Extensions.Logging;

namespace Lordaren.Apps.JobRunner.Jobs;

public class FullMajOctagriJob : BaseMajOctagriJob
{
    public FullMajOctagriJob()
        : base(JobType.Create(new JobTypeId(102), 10, "Rechargement OCTAGRI - Mode complet.", "Recharge OCTAGRI en récupérant chaque table de manière complète."))
    {
    }

    protected override async Task<JobResult> ProcessJobAsync(IServiceProvider serviceProvider, UserId userId, string jobOptions, TickProgress progress, CancellationToken cancellationToken)
    {
        return await BaseMajOctagriJob.ReloadOctagriAsync(ModeRechargementOctagri.ReloadTotal, serviceProvider, Logger, cancellationToken);
    }
}
