/*
 * Job type 101 runs the OCTAGRI reload in Differential mode, which the job description says
 * fetches only data changed since the last reload. It ignores its options, the user id and the
 * progress object, and leaves all result mapping to the shared base helper.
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

public class QuickMajOctagriJob : BaseMajOctagriJob
{
    public QuickMajOctagriJob()
        : base(JobType.Create(new JobTypeId(101), 10, "Rechargement OCTAGRI - Mode différentiel.", "Recharge OCTAGRI en récupérant les données modifiées depuis de dernier rechargement."))
    {
    }

    protected override async Task<JobResult> ProcessJobAsync(IServiceProvider serviceProvider, UserId userId, string jobOptions, TickProgress progress, CancellationToken cancellationToken)
    {
        return await BaseMajOctagriJob.ReloadOctagriAsync(ModeRechargementOctagri.Differential, serviceProvider, Logger, cancellationToken);
    }
}
