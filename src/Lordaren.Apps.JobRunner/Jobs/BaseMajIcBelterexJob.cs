/*
 * Abstract base for jobs that reload the BELTEREX infocentre. It offers two static helpers: one
 * runs an InfocentreLoader for a single programme, the other for an explicit list of elements, and
 * each turns the outcome into a JobResult. The loader's report decides the code: zero errors gives
 * Success and any other count gives Error. Cancellation gives UserRequestCancel, and any other
 * exception gives Error with the exception message appended. Neither helper rethrows, so the
 * caller always receives a JobResult.
 */
using Lordaren.InfraElevage.JobProcessing;
using GallaTor.Domain.Authorization.StrongIds;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog.Context;
using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.DataModels;
using Lordaren.ReloadProcess.Infocentre;

namespace Lordaren.Apps.JobRunner.Jobs;

public abstract class BaseMajIcBelterexJob : BaseJobDefinition
{
    protected BaseMajIcBelterexJob(JobType jobType)
        : base(jobType)
    {
    }

    /// <summary>
    /// Reloads the infocentre for one programme and never throws; the caller reads Success, Error
    /// or UserRequestCancel from the returned JobResult.
    /// </summary>
    protected static async Task<JobResult> ReloadIcBelterexAsync(
        InfraElevage.MajIC.StrongIds.ProgrammeId programmeId,
        UserId userId,
        IServiceProvider serviceProvider,
        ILogger logger,
        CancellationToken cancellationToken)
    {
        // A fresh GUID per run goes into the TaskInfo property, so log lines from two runs on the
        // same programme can still be told apart.
        var taskGuid = Guid.NewGuid();
        // Every log line written inside this block, including by the loader, carries the TaskInfo
        // property; it is removed when the block ends.
        using (LogContext.PushProperty("TaskInfo", $"(Rechargement IC BELTEREX [{programmeId.PId}]: {taskGuid})"))
        {
            var message = string.Empty;
            var jobResultCode = JobResultCode.Success;
            try
            {
                // The loader is scoped to the try block, so it is disposed before either catch
                // block runs, even when the call throws.
                using var loader = new InfocentreLoader(serviceProvider, logger);
                var bilan = await loader.TraitementMajAsync(programmeId, userId, cancellationToken);

                // Only the loader's error count is checked: a report with 0 errors is Success,
                // while 1 or more errors is Error even if some of the work succeeded.
                if (bilan.NombreErreur == 0)
                {
                    message = $"Le processus de rechargement IC BELTEREX [{programmeId.PId}] s'est terminé avec succès.";
                    jobResultCode = JobResultCode.Success;
                    logger.LogInformation(message);
                }
                else
                {
                    message = $"Une erreur s'est produite lors du processus de rechargement IC BELTEREX [{programmeId.PId}].";
                    jobResultCode = JobResultCode.Error;
                    logger.LogError(message);
                }
            }
            catch (OperationCanceledException)
            {
                // OperationCanceledException, and TaskCanceledException which derives from it, is
                // reported as a user cancellation rather than as an error.
                message = $"Le processus de rechargement IC BELTEREX [{programmeId.PId}] a été stoppé de manière explicite.";
                jobResultCode = JobResultCode.UserRequestCancel;
                logger.LogWarning(message);
            }
            catch (Exception ex)
            {
                // Only the exception's Message goes into the result text; the full exception is
                // passed to the logger on the next line.
                message = $"Une erreur inattendue s'est produite lors du processus de rechargement IC BELTEREX [{programmeId.PId}].\nException : {ex.Message}.";
                jobResultCode = JobResultCode.Error;
                logger.LogError(ex, message);
            }

            return new JobResult(jobResultCode, message);
        }
    }

    /// <summary>
    /// Same flow as the programme overload, but the loader works from a caller-supplied list of
    /// element ids, and the log labels read "Mode Manuel" instead of a programme id.
    /// </summary>
    protected static async Task<JobResult> ReloadIcBelterexAsync(
        IEnumerable<InfraElevage.MajIC.StrongIds.ElementId> elements,
        UserId userId,
        IServiceProvider serviceProvider,
        ILogger logger,
        CancellationToken cancellationToken)
    {
        var taskGuid = Guid.NewGuid();
        using (LogContext.PushProperty("TaskInfo", $"(Rechargement IC BELTEREX [Mode Manuel]: {taskGuid})"))
        {
            var message = string.Empty;
            var jobResultCode = JobResultCode.Success;
            try
            {
                using var loader = new InfocentreLoader(serviceProvider, logger);
                var bilan = await loader.TraitementMajAsync(elements, userId, cancellationToken);

                if (bilan.NombreErreur == 0)
                {
                    message = $"Le processus de rechargement IC BELTEREX [Mode Manuel] s'est terminé avec succès.";
                    jobResultCode = JobResultCode.Success;
                    logger.LogInformation(message);
                }
                else
                {
                    message = $"Une erreur s'est produite lors du processus de rechargement IC BELTEREX [Mode Manuel].";
                    jobResultCode = JobResultCode.Error;
                    logger.LogError(message);
                }
            }
            catch (OperationCanceledException)
            {
                message = $"Le processus de rechargement IC BELTEREX [Mode Manuel] a été stoppé de manière explicite.";
                jobResultCode = JobResultCode.UserRequestCancel;
                logger.LogWarning(message);
            }
            catch (Exception ex)
            {
                message = $"Une erreur inattendue s'est produite lors du processus de rechargement IC BELTEREX [Mode Manuel].\nException : {ex.Message}.";
                jobResultCode = JobResultCode.Error;
                logger.LogError(message);
            }

            return new JobResult(jobResultCode, message);
        }
    }
}
