/*
 * Synchronises tier-related tables from the EdeNew database to the EdeOld database as a job of
 * type 502, in two consecutive steps. The first step, SynchronizeAsync, passes a fixed list of
 * "belterex" tables and a worker on the destination database to the inherited SyncTablesAsync,
 * then compacts the destination. The second step is the inherited SynchronizeTiersAsync. Both
 * steps always run in that order, and the job is reported Failed if either returns false. The
 * result is logged and returned with a French message.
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
/// Work job to synchronize BELTEREX tiers tables to V5 (old EDE).
/// </summary>
public class SyncTiersBelterexV5Job : BaseSyncJob
{
    /// <summary>
    /// Creates a new instance of <see cref="SyncTiersBelterexV5Job"/>.
    /// </summary>
    public SyncTiersBelterexV5Job()
        : base(
            jobType: JobType.Create(
                new JobTypeId(502),
                5,
                "Synchronisation des tables 'tiers' pour la V5.",
                "Synchronise les tables (BELTEREX et locales) relatives aux tiers de la V6 vers la V5 en attendant la migration définitive."))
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
        // This GUID only identifies the run in the TaskInfo log property. Every log written by
        // both steps, and by the base helpers they call, falls inside this scope.
        var requestId = Guid.NewGuid();
        using (LogContext.PushProperty("TaskInfo", $"(Sync tiers BELTEREX to V5:{requestId})"))
        {
            // res starts true and is only cleared, so it ends true only if both steps return true.
            var res = true;
            string message;
            JobResultCode code;

            var resSync = await SynchronizeAsync(serviceProvider, progress, cancellationToken);
            if (!resSync)
            {
                res = false;
            }

            // resSync is reused, and this step runs even when the table sync failed. For example,
            // false then true still sets res to false and yields Failed.
            resSync = await SynchronizeTiersAsync(serviceProvider, progress, cancellationToken);
            if (!resSync)
            {
                res = false;
            }

            // Success is logged at information level and failure at error level. The message text
            // is also returned in the JobResult.
            if (res)
            {
                // Success
                message = "Le processus de synchronisation des tables 'tiers' BELTEREX vers la V5 s'est terminé avec succès.";
                code = JobResultCode.Success;
                LogInformation(message);
            }
            else
            {
                // Failed
                message = "Le processus de synchronisation des tables 'tiers' BELTEREX vers la V5 a rencontré un certain nombre d'erreurs.";
                code = JobResultCode.Failed;
                LogError(message);
            }

            return new JobResult(code, message);
        }
    }

    private async Task<bool> SynchronizeAsync(IServiceProvider serviceProvider, TickProgress progress, CancellationToken cancellationToken)
    {
        // GetRequiredService throws when IDbStore is not registered. The worker is created before
        // the try block, so a failure at this point needs no disposal.
        var dbStore = serviceProvider.GetRequiredService<IDbStore>();
        var dbDest = dbStore.NewWorker<SqlServerDapperWorker>(LordarenDatabases.EdeOld);
        try
        {
            // Prepare tables to sync from V6 to V5
            var dbSource = LordarenDatabases.EdeNew;
            // Each entry gives the source database, schema and table name, then a number and a
            // flag that go to TableInfo unchanged. Every entry here uses false, and several tables
            // share a number, such as 52 for DET, PERSID and DETENTEUR. The list reaches
            // SyncTablesAsync in this order.
            var tables = new List<TableInfo>()
            {
                new(dbSource, "belterex", "ABO_INTERNET", 88, false),
                new(dbSource, "belterex", "REF_ABO_INTERNET", 88, false),
                new(dbSource, "belterex", "ADR", 2, false),
                new(dbSource, "belterex", "ASS", 48, false),
                new(dbSource, "belterex", "CHEPAC", 49, false),
                new(dbSource, "belterex", "CHEPCO", 51, false),
                new(dbSource, "belterex", "CHEPID", 50, false),
                new(dbSource, "belterex", "CHESPR", 23, false),
                new(dbSource, "belterex", "PRD", 23, false),
                new(dbSource, "belterex", "CHS", 3, false),
                new(dbSource, "belterex", "PCO", 84, false),
                new(dbSource, "belterex", "CONDUITE_CHEPTEL", 84, false),
                new(dbSource, "belterex", "DET", 52, false),
                new(dbSource, "belterex", "PERSID", 52, false),
                new(dbSource, "belterex", "DETENTEUR", 52, false),
                new(dbSource, "belterex", "ENT", 24, false),
                new(dbSource, "belterex", "IND", 25, false),
                new(dbSource, "belterex", "NUMDET", 74, false),
                new(dbSource, "belterex", "NUMEXP", 74, false),
                new(dbSource, "belterex", "RAT", 22, false),
                new(dbSource, "belterex", "ECB", 26, false),
                new(dbSource, "belterex", "PES", 26, false),
                new(dbSource, "belterex", "CHCCPO", 26, false),
                new(dbSource, "belterex", "RVG_NUCHEP", 94, false),
                new(dbSource, "belterex", "RVG_PERSID", 94, false),
                new(dbSource, "belterex", "RVG_CHEPCO", 94, false),
                new(dbSource, "belterex", "RVG_CHESTU", 94, false),
                new(dbSource, "belterex", "RVG_CTRCPB", 94, false),
            };

            // The source database travels inside each TableInfo, so only the destination worker is
            // passed here.
            var res = await SyncTablesAsync(serviceProvider, tables, dbDest, progress, cancellationToken);

            // The destination is compacted whether the table sync returned true or false. An
            // exception from SyncTablesAsync skips compaction and goes straight to the finally
            // block.
            dbDest.CompactDatabase(DatabaseShrinkMode.FullCompact, 900);

            return res;
        }
        finally
        {
            // Disposal runs on both return and exception, so the destination worker is released
            // before SynchronizeTiersAsync starts.
            dbDest?.Dispose();
        }
    }
}
