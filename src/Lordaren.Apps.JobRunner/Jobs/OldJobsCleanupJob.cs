/*
 * Deletes jobs that finished more than a given number of days ago, as a registered job type.
 * ProcessJobAsync reads the day count from the job's option string and rejects anything that is
 * not a positive integer. It then hands the count to OldJobsCleaner on the thread pool and turns
 * the cleaner's boolean outcome into a JobResult. Progress is reported after each validation step
 * and once more at the end.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GallaTor.Domain.Authorization.StrongIds;
using GallaTor.Monitoring;
using Lordaren.InfraElevage.JobProcessing;
using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.DataModels;
using Lordaren.InfraElevage.Process.StrongIds;
using Serilog.Context;

namespace Lordaren.Apps.JobRunner.Jobs;

/// <summary>
/// Job de nettoyage des jobs terminés depuis un certain nombre de jours.
/// </summary>
public class OldJobsCleanupJob : BaseJobDefinition
{
    /// <summary>
    /// Registers the job type with id 2; the description tells operators that the day count is
    /// supplied as the job option.
    /// </summary>
    public OldJobsCleanupJob()
        : base(JobType.Create(new JobTypeId(2),
                              99,
                              "Suppression des anciens jobs.",
                              "Supprime les jobs terminés depuis plus de X jours. Le paramètre 'X' correspond au nombre "
                              + "de jours et il est donné en option du job."))
    {
    }

    /// <summary>
    /// Traitement de nettoyage des jobs.
    /// </summary>
    /// <inheritdoc cref="BaseJobDefinition.ProcessJobAsync" />
    protected override async Task<JobResult> ProcessJobAsync(IServiceProvider    serviceProvider,
                                                             UserId              userId,
                                                             string              jobOptions,
                                                             TickProgress?       progress,
                                                             CancellationToken   cancellationToken)
    {
        // Log de contexte du job de traitement
        Guid taskToken = Guid.NewGuid();
        // Every log line written until the method returns carries this TaskInfo value, and the
        // fresh GUID keeps one run's entries apart from another's.
        using var logTaskInfo = LogContext.PushProperty("TaskInfo", $"(Old Jobs Cleanup:{taskToken})");
        
        // --------------------------------

        if (String.IsNullOrEmpty(jobOptions) || !Int32.TryParse(jobOptions, out var nbJours))
        {
            // Reached for null, empty or non-numeric options such as "abc"; a value like "-3"
            // parses successfully and is caught by the next check instead.
            string message = "Le processus de nettoyage des anciens jobs n'a pas pu se faire car la valeur de l'option "
                             + $"du job '{jobOptions}' n'a pas pu être convertie en un nombre de jours.";
            LogError(message);
            return new JobResult(JobResultCode.Failed, message);
        }
        progress?.Report();

        // Zero and negative counts are both rejected, for example "0" or "-3", so only 1 and above
        // reach the cleaner.
        if (nbJours <= 0)
        {
            string message = "Le processus de nettoyage des anciens jobs n'a pas pu se faire car le nombre de jours "
                             + $"({nbJours}) n'est pas un entier supérieur strict à 0.";
            LogError(message);
            return new JobResult(JobResultCode.Failed, message);            
        }
        progress?.Report();

        // --------------------------------

        OldJobsCleaner cleaner = new(serviceProvider, Logger);

        string        resultMessage;
        JobResultCode resultCode;

        // The cleaner runs on the thread pool with the job's cancellation token. A false return
        // selects the failed result. An exception from the cleaner is not caught here and leaves
        // the method.
        if (!await Task.Run(() => cleaner.NettoyerAnciensJobs(nbJours, cancellationToken)))
        {
            resultMessage = "Le processus de nettoyage des anciens jobs a rencontré une erreur et ne n'est pas terminé correctement.";
            resultCode = JobResultCode.Failed;
            LogError(resultMessage);
        }
        else
        {
            resultMessage = "Le processus de nettoyage des anciens jobs s'est terminé avec succès.";
            resultCode = JobResultCode.Success;
            LogInformation(resultMessage);
        }

        // --------------------------------

        progress?.Report();

        // Validation failures return earlier, so this result always reflects the cleaner's
        // outcome.
        return new JobResult(resultCode, resultMessage);
    }
}
