/*
 * Job type 111 reloads the BELTEREX infocentre for a single programme. The whole jobOptions string
 * is taken as the programme id, wrapped in a ProgrammeId and handed to the shared reload helper.
 * Because the check and the conversion happen before that helper's try block, a null option throws
 * instead of producing a result.
 */
using Lordaren.InfraElevage.JobProcessing;
using GallaTor.Monitoring;
using Lordaren.InfraElevage.Process.StrongIds;
using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.DataModels;
using GallaTor.Domain.Authorization.StrongIds;
using Microsoft.Extensions.Logging;

namespace Lordaren.Apps.JobRunner.Jobs;

public class MajIcBelterexByProgJob : BaseMajIcBelterexJob
{
    public MajIcBelterexByProgJob()
        : base(JobType.Create(new JobTypeId(111), 11, "Rechargement IC BELTEREX - A partir d'un programme.", "Recharge de l'infocentre BELTEREX à partir d'un programme."))
    {
    }

    protected override async Task<JobResult> ProcessJobAsync(IServiceProvider serviceProvider, UserId userId, string jobOptions, TickProgress progress, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(jobOptions);

        // The option string is passed to ProgrammeId unchanged; there is no trimming and no format
        // check here.
        var programmeId = new InfraElevage.MajIC.StrongIds.ProgrammeId(jobOptions);

        return await BaseMajIcBelterexJob.ReloadIcBelterexAsync(programmeId, userId, serviceProvider, Logger, cancellationToken);
    }
}
