/*
 * Abstract base for OCTAGRI reload jobs. Its single static helper runs an OctagriLoader in the
 * requested mode, either full or differential, inside a Serilog log context tagged with the mode
 * and a fresh GUID. The loader's boolean result maps to Success or Error. Cancellation is reported
 * as UserRequestCancel, and any other exception as Error. The helper always returns a JobResult
 * instead of rethrowing.
 */
using Lordaren.InfraElevage.JobProcessing;
using Lordaren.ReloadProcess.Octagri;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog.Context;
using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.DataModels;

namespace Lordaren.Apps.JobRunner.Jobs;

public abstract class BaseMajOctagriJob : BaseJobDefinition
{
    protected BaseMajOctagriJob(JobType jobType)
        : base(jobType)
    {
    }

    protected static async Task<JobResult> ReloadOctagriAsync(
        ModeRechargementOctagri modeRechargement,
        IServiceProvider serviceProvider,
        ILogger logger,
        CancellationToken cancellationToken)
    {
        var taskGuid = Guid.NewGuid();
        // The mode is written into TaskInfo, so full and differential runs show up separately in
        // the logs.
        using (LogContext.PushProperty("TaskInfo", $"(Rechargement OCTAGRI [{modeRechargement}]: {taskGuid})"))
        {
            var message = string.Empty;
            var jobResultCode = JobResultCode.Success;
            try
            {
                var loader = new OctagriLoader(serviceProvider, logger);
                // The loader reports only true or false, so the result message cannot say which
                // part of the reload failed.
                bool isOk = await loader.ReloadAsync(modeRechargement, cancellationToken);

                if (isOk)
                {
                    message = $"Le processus de rechargement OCTAGRI [{modeRechargement}] s'est terminé avec succès.";
                    jobResultCode = JobResultCode.Success;
                    logger.LogInformation(message);
                }
                else
                {
                    message = $"Une erreur s'est produite lors du processus de rechargement OCTAGRI [{modeRechargement}].";
                    jobResultCode = JobResultCode.Error;
                    logger.LogError(message);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is caught before the general Exception handler, so a stopped reload
                // is reported as UserRequestCancel rather than Error.
                message = $"Le processus de rechargement OCTAGRI [{modeRechargement}] a été stoppé de manière explicite.";
                jobResultCode = JobResultCode.UserRequestCancel;
                logger.LogWarning(message);
            }
            catch (Exception ex)
            {
                message = $"Une erreur inattendue s'est produite lors du processus de rechargement OCTAGRI [{modeRechargement}].\nException : {ex.Message}.";
                jobResultCode = JobResultCode.Error;
                logger.LogError(message);
            }

            return new JobResult(jobResultCode, message);
        }
    }
}
