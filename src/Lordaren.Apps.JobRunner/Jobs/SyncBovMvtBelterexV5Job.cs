/*
 * Copies a fixed set of "belterex" and "stats" tables from the EdeNew database to the EdeOld
 * database and reports the outcome as a job of type 503. ProcessJobAsync opens a logging scope,
 * runs SynchronizeAsync, and turns its boolean into a result code and a French message.
 * SynchronizeAsync opens a worker on the destination database and passes it, with the table list,
 * progress and cancellation, to the inherited SyncTablesAsync. It then compacts the destination
 * and disposes the worker.
 */
namespace Lordaren.Apps.JobRunner.Jobs;

using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.DataModels;
using Lordaren.InfraElevage.Process.StrongIds;
using GallaTor.Domain.Authorization.StrongIds;
using GallaTor.Monitoring;
using Microsoft.Extensions.DependencyInjection;
using Serilog.Context;

/// <summary>
/// Work job to synchronize BELTEREX bov/mvt tables to V5 (old EDE).
/// </summary>
public class SyncBovMvtBelterexV5Job : BaseSyncJob
{
    /// <summary>
    /// Creates a new instance of <see cref="SyncBovMvtBelterexV5Job"/>.
    /// </summary>
    public SyncBovMvtBelterexV5Job()
        : base(
            jobType: JobType.Create(
                new JobTypeId(503),
                5,
                "Synchronisation des tables 'bov/mvt' pour la V5.",
                "Synchronise les tables BELTEREX relatives aux bovins et mouvements de la V6 vers la V5 en attendant la migration définitive."))
    {
    }

    /// <summary>
    /// Process a job and return result.
    /// Never throws exceptions.
    /// </summary>
    /// <param name="serviceProvider">Service provider instance.</param>
    /// <param name="userId">Asking user id.</param>
    /// <param name="jobOptions">Job options (serialized object).</param>
    /// <param name="progress">Progress tracker.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Result of job processing.</returns>
    protected override async Task<JobResult> ProcessJobAsync(IServiceProvider serviceProvider, UserId userId, string jobOptions, TickProgress progress, CancellationToken cancellationToken)
    {
        // The GUID only tags this run's logs. Every log written inside the using block, including
        // those from SynchronizeAsync and the base helpers, carries the TaskInfo property until
        // the scope is disposed on return.
        var requestId = Guid.NewGuid();
        using (LogContext.PushProperty("TaskInfo", $"(Sync bov/mvt BELTEREX to V5:{requestId})"))
        {
            // res starts true and is only ever set to false, so a single failing step is enough to
            // mark the whole job Failed.
            var res = true;
            string message;
            JobResultCode code;

            var resSync = await SynchronizeAsync(serviceProvider, progress, cancellationToken);
            if (!resSync)
            {
                res = false;
            }

            // The outcome is both logged and returned. Success is logged at information level and
            // failure at error level, and the same message text goes into the JobResult.
            if (res)
            {
                // Success
                message = "Le processus de synchronisation des tables 'bovins/mouvements' BELTEREX vers la V5 s'est terminé avec succès.";
                code = JobResultCode.Success;
                LogInformation(message);
            }
            else
            {
                // Failed
                message = "Le processus de synchronisation des tables 'bovins/mouvements' BELTEREX vers la V5 a rencontré un certain nombre d'erreurs.";
                code = JobResultCode.Failed;
                LogError(message);
            }

            return new JobResult(code, message);
        }
    }

    private async Task<bool> SynchronizeAsync(IServiceProvider serviceProvider, TickProgress progress, CancellationToken cancellationToken)
    {
        // GetRequiredService throws if no IDbStore is registered. The worker is created before the
        // try, so a failure there leaves nothing to dispose.
        var dbStore = serviceProvider.GetRequiredService<IDbStore>();
        var dbDest = dbStore.NewWorker<SqlServerDapperWorker>(LordarenDatabases.EdeOld);
        try
        {
            // Prepare tables to sync from V6 to V5
            var dbSource = LordarenDatabases.EdeNew;
            // Each entry gives the source database, schema and table name, then a number and a
            // flag that go to TableInfo unchanged. The entries reach SyncTablesAsync in this
            // order.
            var tables = new List<TableInfo>()
            {
                new(dbSource, "belterex", "BOVIDE", 44, true),
                new(dbSource, "belterex", "BOFIGE", 44, true),
                new(dbSource, "belterex", "BOV", 81, true),
                new(dbSource, "belterex", "FG", 81, true),
                new(dbSource, "belterex", "FG_DERNIER_MOIS", 115, false),
                new(dbSource, "belterex", "GEN", 46, true),
                new(dbSource, "belterex", "DAB", 64, true),
                new(dbSource, "belterex", "IPGMOU", 34, true),
                new(dbSource, "belterex", "MVT", 30, true),
                new(dbSource, "belterex", "OPE", 61, true),
                new(dbSource, "belterex", "CHEZOO", 62, true),
                new(dbSource, "belterex", "ANRG", 53, false),
                new(dbSource, "belterex", "BOCOGE", 53, false),
                new(dbSource, "belterex", "ANRG2", 53, false),
                new(dbSource, "belterex", "RFI", 47, false),
                new(dbSource, "belterex", "EVTREPRO", 91, true),
                new(dbSource, "belterex", "RVG_IPGMOU", 95, true),
                new(dbSource, "belterex", "RVG_BOVIDE", 96, true),
                new(dbSource, "belterex", "RVG_BOFIGE", 96, true),
                new(dbSource, "belterex", "RVG_BOVIGE", 104, true),
                new(dbSource, "stats", "TAUREAUX_POTENTIELS", 0, false),
                new(dbSource, "stats", "NotifMVT", 0, false),
            };

            // Only the destination worker is passed here, because each TableInfo already carries
            // its own source database.
            var res = await SyncTablesAsync(serviceProvider, tables, dbDest, progress, cancellationToken);

            // Compaction runs after every sync that returns, whether the result is true or false.
            // If SyncTablesAsync throws, compaction is skipped and only the finally block runs.
            dbDest.CompactDatabase(DatabaseShrinkMode.FullCompact, 900);

            return res;
        }
        finally
        {
            // The worker is disposed both on a normal return and when an exception leaves the try
            // block.
            dbDest?.Dispose();
        }
    }
}
