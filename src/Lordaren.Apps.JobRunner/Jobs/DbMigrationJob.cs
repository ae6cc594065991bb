/*
 * Job type 1 migrates the application databases through LordarenDBMigrator and maps the migration
 * outcome onto a JobResult. The migration is synchronous, so it runs on the thread pool. Each
 * known MigrationResult gets a fixed message and code: Done and NoNeed give Success,
 * OneErrorOccured and CouldntMigrate give Error, and ApplicationMustRestart gives Warning. Unlike
 * the reload helpers, this job catches nothing, so an exception from the migrator or an unknown
 * result propagates to the caller.
 */
using Lordaren.Core.Data;
using Lordaren.InfraElevage.JobProcessing;
using GallaTor.Monitoring;
using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.DataModels;
using Lordaren.InfraElevage.Process.StrongIds;
using GallaTor.Data.Migration;
using GallaTor.Domain.Authorization.StrongIds;
using Serilog.Context;

namespace Lordaren.Apps.JobRunner.Jobs;

public class DbMigrationJob : BaseJobDefinition
{
    public DbMigrationJob()
        : base(JobType.Create(new JobTypeId(1), 1, "Migration des bases de données.", "Migre les différentes bases de données dans la version prise en charge par les composants liés à ces bases de données."))
    {
    }

    /// <summary>
    /// Ignores jobOptions, progress and the user id; the migration runs the same way for every
    /// caller.
    /// </summary>
    protected override async Task<JobResult> ProcessJobAsync(IServiceProvider serviceProvider, UserId userId, string jobOptions, TickProgress progress, CancellationToken cancellationToken)
    {
        var taskGuid = Guid.NewGuid();
        using (LogContext.PushProperty("TaskInfo", $"(Migration DBs:{taskGuid})"))
        {
            // Préparation du contexte du process
            var mig = new LordarenDBMigrator(serviceProvider);

            // Migration des bases de données
            var migrateResult = await Task.Run(() =>
            {
                // Task.Run moves the blocking Migrate call off the caller's thread; the
                // cancellation token is not passed to it, so the migration runs to completion once
                // started.
                return mig.Migrate();
            });

            // Traitement du résultat
            var message = String.Empty;
            var jobResultCode = JobResultCode.Success;

            switch (migrateResult)
            {
                case MigrationResult.Done:
                    message = "Le processus de migration des bases de données s'est terminé avec succès.";
                    jobResultCode = JobResultCode.Success;
                    LogInformation(message);
                    break;

                // Databases that are already up to date count as success, so a repeated run of
                // this job does not report an error.
                case MigrationResult.NoNeed:
                    message = "Aucune migration des bases de données n'a été nécessaire car toutes les bases sont à jour.";
                    jobResultCode = JobResultCode.Success;
                    LogInformation(message);
                    break;

                case MigrationResult.OneErrorOccured:
                    message = "Une erreur s'est produite lors du processus de migration des bases de données.";
                    jobResultCode = JobResultCode.Error;
                    LogError(message);
                    break;

                case MigrationResult.CouldntMigrate:
                    message = "Le processus de migration des bases de données n'a pas pu aboutir.";
                    jobResultCode = JobResultCode.Error;
                    LogError(message);
                    break;

                // A required restart is neither success nor failure, so it is reported as Warning.
                case MigrationResult.ApplicationMustRestart:
                    message = "Le processus de migration des bases de données doit redémarrer.";
                    jobResultCode = JobResultCode.Warning;
                    LogWarning(message);
                    break;

                default:
                    // Any MigrationResult value not listed above throws here instead of returning
                    // a JobResult.
                    throw new NotImplementedException($"La valeur {migrateResult} n'est pas prise en charge.");
            }

            return new JobResult(jobResultCode, message);
        }
    }

}
