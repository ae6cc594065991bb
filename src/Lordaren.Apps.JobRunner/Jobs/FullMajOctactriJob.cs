using Lordaren.JobProcessing;
using Lordaren.InfraElevage.Process.Entities;
using Lordaren.InfraElevage.Process.StrongIds;
using Lordaren.ReloadProcess.Octagri;
using GallaTor.Data;
using GallaTor.Domain.Authorization.StrongIds;
using Microsoft.Extensions.Logging;

namespace Lordaren.Apps.JobRunner.Jobs;

public class FullMajOctactriJob : BaseMajOctactriJob
{
    public FullMajOctactriJob()
        : base(JobType.Create(new JobTypeId(102), 10, "Rechargement OCTAGRI - Mode complet.", "Recharge OCTAGRI en récupérant chaque table de manière complète."))
    {
    }

    protected override async Task<JobResult> ProcessJobAsync(IServiceProvider serviceProvider, UserId userId, string jobOptions, ILogger logger, CancellationToken cancellationToken)
    {
        var result = await BaseMajOctactriJob.ReloadOctagriAsync(ModeRechargementOctagri.Full, serviceProvider, logger, cancellationToken);
        return result;
    }
}
