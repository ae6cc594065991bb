/*
 * Job type 112 reloads the BELTEREX infocentre for a hand-picked list of elements. jobOptions
 * holds integer ids separated by semicolons; each one is parsed into an ElementId, and the full
 * list goes to the shared reload helper. Parsing happens outside that helper's error handling, so
 * malformed options throw before any reload starts.
 */
using Lordaren.InfraElevage.JobProcessing;
using GallaTor.Monitoring;
using Lordaren.InfraElevage.Process.StrongIds;
using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.DataModels;
using GallaTor.Domain.Authorization.StrongIds;
using Microsoft.Extensions.Logging;

namespace Lordaren.Apps.JobRunner.Jobs;

public class MajIcBelterexManualJob : BaseMajIcBelterexJob
{
    public MajIcBelterexManualJob()
        : base(JobType.Create(new JobTypeId(112), 11, "Rechargement IC BELTEREX - Mode manuel.", "Recharge de l'infocentre BELTEREX à partir d'une liste d'élément définie manuellement."))
    {
    }

    protected override async Task<JobResult> ProcessJobAsync(IServiceProvider serviceProvider, UserId userId, string jobOptions, TickProgress progress, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(jobOptions);

        var elementIds = new List<InfraElevage.MajIC.StrongIds.ElementId>();
        // For example, "12;34" yields 12 and 34. "12;" yields an empty last item, and an empty
        // option string yields a single empty item; both fail to parse and throw.
        var elements = jobOptions.Split(';');

        foreach (var element in elements)
        {
            // With the default integer style, surrounding spaces are accepted, so "12; 34" still
            // parses, but "12.5" or "abc" do not.
            if (!Int32.TryParse(element, out var id))
            {
                // The first invalid item aborts the whole job, so no element is reloaded when any
                // single entry is bad.
                throw new InvalidOperationException($"L'option <{element}> ne peut pas être traitée car elle ne correspond pas à un nombre entier.");
            }

            var elementId = new InfraElevage.MajIC.StrongIds.ElementId(id);
            elementIds.Add(elementId);
        }

        return await BaseMajIcBelterexJob.ReloadIcBelterexAsync(elementIds, userId, serviceProvider, Logger, cancellationToken);
    }
}
