/*
 * Copies a fixed set of belterex and stats tables from the EdeNew database into EdeOld, then runs
 * SynchronizeTiersAsync, as a registered job. ProcessJobAsync runs the two passes one after the
 * other and reports failure if either returned false. SynchronizeAsync opens a Dapper worker on
 * the destination, builds the table list with EdeNew as source, and delegates the copy to
 * SyncTablesAsync. It then compacts the destination and disposes the worker in a finally block.
 * The same progress sink and cancellation token are passed down through every step.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using GallaTor.Domain.Authorization.StrongIds;
using GallaTor.Monitoring;
using Lordaren.Core.Data;
using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.DataModels;
using Lordaren.InfraElevage.Process.StrongIds;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using System;
using Serilog.Context;

namespace Lordaren.Apps.JobRunner.Jobs;

/// <summary>
/// Job de synchronisation des tables 'BELTEREX' pour la V5
/// </summary>
public class SyncBelterexV5Job : BaseSyncJob
{
    /// <summary>
    /// Registers the job type with id 502; the description states the direction of the copy, V6
    /// tables towards V5.
    /// </summary>
    public SyncBelterexV5Job()
        : base(JobType.Create(new JobTypeId(502), 11, "Synchronisation des tables 'BELTEREX' pour la V5.",
               "Synchronise les tables BELTEREX tiers de la V6 vers la V5 en attendant la migration définitive."))
    {
    }

    /// <summary>
    /// Traitement de synchronisation des tables BELTEREX
    /// </summary>
    /// <inheritdoc cref="BaseSyncJob.ProcessJobAsync" />  
    protected override async Task<JobResult> ProcessJobAsync(IServiceProvider  serviceProvider,
                                                             UserId            userId,
                                                             string            jobOptions,
                                                             TickProgress?     progress,
                                                             CancellationToken cancellationToken = default)
    {
        // Log de contexte du job de traitement
        Guid taskToken = Guid.NewGuid();
        // Pushes a TaskInfo property with a fresh GUID into the Serilog context for the whole run,
        // so both synchronisation passes log under the same token.
        using var logTaskInfo = LogContext.PushProperty("TaskInfo", $"(Sync BELTEREX to V5:{taskToken})");
        
        // --------------------------------

        bool res = true;

        // A failure here only clears res and does not return early, so the tiers pass below still
        // runs after a failed first pass.
        if (!await SynchronizeAsync(serviceProvider, progress, cancellationToken))
        {
            res = false;
        }

        // Synchronisation des tables de 'tiers'
        if (!await SynchronizeTiersAsync(serviceProvider, progress, cancellationToken))
        {
            // The tiers pass receives the same service provider, progress sink and cancellation
            // token as the first pass.
            res = false;
        }
        
        // --------------------------------

        string message;
        JobResultCode jobResult;
        
        // res is true only when both passes returned true; for example, a successful first pass
        // and a failed tiers pass still give Failed.
        if (res)
        {
            message = "Le processus de synchronisation des tables BELTEREX vers la V5 s'est terminé avec succès.";
            jobResult = JobResultCode.Success;
            LogInformation(message);
        }
        else
        {
            // Failed is returned whether one pass or both failed, and the message does not say
            // which.
            message = "Le processus de synchronisation des tables BELTEREX vers la V5 a rencontré un certain nombre d'erreurs.";
            jobResult = JobResultCode.Failed;
            LogError(message);
        }

        // The job result carries the same message that was just logged.
        return new JobResult(jobResult, message);
    }

    /// <summary>
    /// Le processus de synchro, proprement dit.
    /// </summary>
    private async Task<bool> SynchronizeAsync(IServiceProvider  serviceProvider,
                                              TickProgress?     progress,
                                              CancellationToken cancellationToken = default)
    {
        // GetRequiredService throws if no IDbStore is registered, before any worker is created.
        // Only the EdeOld database is opened here. EdeNew appears only as the source named in each
        // table entry, so this method never opens a worker on it itself.
        var dbStore = serviceProvider.GetRequiredService<IDbStore>();

        // nous synchronisons uniquement dans l’EDE "old" car c'des tables qui doivent subsister encore un certain temps
        var dbDest = dbStore.NewWorker<SqlServerDapperWorker>(LordarenDatabases.EdeOld); 

        // The try begins after the worker exists, so the finally disposes it whether the copy and
        // compaction return normally or throw. Every entry below takes EdeNew as source, a schema,
        // a table name and a number. Some entries add a flag, and only COF also receives the five
        // same-name column mappings from bcaCols. REFREP appears twice, once with 11 and once with
        // 66, so SyncTablesAsync receives it in two entries. The list is handed over in the order
        // written.
        try
        {
            // EDE de source
            DBId dbSrc = LordarenDatabases.EdeNew; 
            
            // colonnes spéciales pour l'option du batch de copie
            List<SqlBulkCopyColumnMapping> bcaCols =
            [
                new("NuComFab", "NuComFab"),
                new("TDaLiv", "TDaLiv"),
                new("NuCahCharg", "NuCahCharg"),
                new("TDaEnvAuFab", "TDaEnvAuFab"),
                new("Departement", "Departement")
            ];
            
            // Liste des tables à synchroniser
            List<TableInfo> tableInfos =
            [
                new(dbSrc, "belterex", "ABO_INTERNET", 88),
                new(dbSrc, "belterex", "REF_ABO_INTERNET", 88),
                new(dbSrc, "belterex", "ADR", 2),
                new(dbSrc, "belterex", "ASS", 48),
                new(dbSrc, "belterex", "CHEPAC", 49),
                new(dbSrc, "belterex", "CHEPCO", 51),
                new(dbSrc, "belterex", "CHEPID", 50),
                new(dbSrc, "belterex", "CHESPR", 23),
                new(dbSrc, "belterex", "PRD", 23),
                new(dbSrc, "stats", "EVOLUTION_CHEPTELS", 23),
                new(dbSrc, "belterex", "CHS", 3),
                new(dbSrc, "belterex", "PCO", 84),
                new(dbSrc, "belterex", "CONDUITE_CHEPTEL", 84),
                new(dbSrc, "belterex", "DET", 52),
                new(dbSrc, "belterex", "PERSID", 52),
                new(dbSrc, "belterex", "DETENTEUR", 52),
                new(dbSrc, "belterex", "ENT", 24),
                new(dbSrc, "belterex", "IND", 25),
                new(dbSrc, "belterex", "NUMDET", 74),
                new(dbSrc, "belterex", "NUMEXP", 74),
                new(dbSrc, "belterex", "RAT", 22),
                new(dbSrc, "belterex", "ECB", 26),
                new(dbSrc, "belterex", "PES", 26),
                new(dbSrc, "belterex", "CHCCPO", 26),
                new(dbSrc, "belterex", "RVG_NUCHEP", 94),
                new(dbSrc, "belterex", "RVG_PERSID", 94),
                new(dbSrc, "belterex", "RVG_CHEPCO", 94),
                new(dbSrc, "belterex", "RVG_CHESTU", 94),
                new(dbSrc, "belterex", "RVG_CTRCPB", 94),
                new(dbSrc, "belterex", "COURRIER", 90),
                new(dbSrc, "belterex", "ANONOT", 98),
                // --------------------
                new(dbSrc, "belterex", "BOVIDE", 44, true),
                new(dbSrc, "belterex", "BOFIGE", 44, true),
                new(dbSrc, "belterex", "BOV", 81, true),
                new(dbSrc, "belterex", "FG", 81, true),
                new(dbSrc, "belterex", "FG_DERNIER_MOIS", 115),
                new(dbSrc, "belterex", "GEN", 46, true),
                new(dbSrc, "belterex", "IPGMOU", 34, true),
                new(dbSrc, "belterex", "MVT", 30, true),
                new(dbSrc, "belterex", "OPE", 61, true),
                new(dbSrc, "belterex", "CHEZOO", 62, true),
                new(dbSrc, "belterex", "ANRG", 53),
                new(dbSrc, "belterex", "BOCOGE", 53),
                new(dbSrc, "belterex", "ANRG2", 53),
                new(dbSrc, "belterex", "RFI", 47),
                new(dbSrc, "belterex", "EVTREPRO", 91, true),
                new(dbSrc, "belterex", "RVG_IPGMOU", 95, true),
                new(dbSrc, "belterex", "RVG_BOVIDE", 96, true),
                new(dbSrc, "belterex", "RVG_BOFIGE", 96, true),
                new(dbSrc, "belterex", "RVG_BOVIGE", 104, true),
                new(dbSrc, "stats", "TAUREAUX_POTENTIELS", 0),
                new(dbSrc, "stats", "NotifMVT", 0),
                // --------------------
                new(dbSrc, "belterex", "CMO", 11, true),
                new(dbSrc, "belterex", "COF", 11, true, bcaCols),
                new(dbSrc, "belterex", "LCM", 11, true),
                new(dbSrc, "belterex", "REFREP", 11, true),
                new(dbSrc, "stats", "TENUE_BOUCLES", 11, true),
                new(dbSrc, "stats", "ETAT_STOCK_N98", 11, true),
                new(dbSrc, "stats", "N98_TRANCHE_DISPONIBLE", 11, true),
                new(dbSrc, "belterex", "SKB", 11, true),
                new(dbSrc, "belterex", "EDI", 13, true),
                new(dbSrc, "belterex", "DAB", 64, true),
                new(dbSrc, "belterex", "FOC", 66, true),
                new(dbSrc, "belterex", "COMOC", 66, true),
                new(dbSrc, "belterex", "REFREP", 66, true),
                new(dbSrc, "belterex", "REPOC", 66, true),
                new(dbSrc, "belterex", "ROCBC", 67, true),
                new(dbSrc, "belterex", "ROCBL", 67, true),
                new(dbSrc, "belterex", "ROC", 67, true),
                new(dbSrc, "belterex", "CIRC", 87, true),
                new(dbSrc, "belterex", "CIRA", 87, true),
                new(dbSrc, "belterex", "PRECIRC", 127, true),
                new(dbSrc, "belterex", "CL_UL", 10),
                new(dbSrc, "belterex", "CL_LACT", 32, true),
                new(dbSrc, "belterex", "BOCLUL", 55, true),
                new(dbSrc, "belterex", "CL_AGTS", 59, true),
                new(dbSrc, "belterex", "CL_OBSV", 71, true),
                new(dbSrc, "belterex", "ULCLDB", 75, true),
                new(dbSrc, "belterex", "BUL_BOVIUL", 78, true),
                new(dbSrc, "belterex", "ULTYCO", 80),
                new(dbSrc, "belterex", "CL_INTER", 86),
                new(dbSrc, "belterex", "RVG_LACT", 97, true),
                new(dbSrc, "belterex", "CL_MOUV", 100, true),
                new(dbSrc, "belterex", "CL_RFTXACTI", 108, true),
                new(dbSrc, "belterex", "CL_ACTIVITE", 108, true),
                new(dbSrc, "stats", "CL_BILAN_ACTIVITE", 108, true),
                new(dbSrc, "belterex", "CL_PALMARES", 109, true),
                new(dbSrc, "belterex", "CL_HIS_ADHCL", 110, true),
                new(dbSrc, "belterex", "CL_CONTRAT", 110, true),
                new(dbSrc, "belterex", "CL_OPTABO", 110, true),
                new(dbSrc, "belterex", "RVG_PALMARES", 114, true),
                new(dbSrc, "belterex", "CL_LAITERIE", 116, true),
                new(dbSrc, "belterex", "ENGDEM", 113, true),
                new(dbSrc, "belterex", "ENGDEM_HISTO", 113, true),
                // --------------------
                new(dbSrc, "belterex", "RFSICI", 58, true),
                new(dbSrc, "belterex", "RFEIPG", 58, true),
                new(dbSrc, "belterex", "RFSIPG", 58, true),
                new(dbSrc, "belterex", "RFREFI", 58, true),
                new(dbSrc, "belterex", "RFTYEI", 58, true),
                new(dbSrc, "belterex", "RFRACE", 58, true),
                new(dbSrc, "belterex", "RFTYER", 58, true),
                new(dbSrc, "belterex", "RFORGA", 58, true),
                new(dbSrc, "belterex", "RFINGC", 58, true),
                new(dbSrc, "belterex", "RFPADI", 58, true),
                new(dbSrc, "belterex", "RFPAIP", 58, true),
                new(dbSrc, "belterex", "RFCDFG", 58, true),
                new(dbSrc, "belterex", "RFCOFG", 58, true),
                new(dbSrc, "belterex", "RFERNR", 58, true),
                new(dbSrc, "belterex", "RFFCEC", 58, true),
                new(dbSrc, "belterex", "RFORSI", 58, true),
                new(dbSrc, "belterex", "RFCOPO", 58, true),
                new(dbSrc, "belterex", "RFVADU", 58, true),
            ];

            // Le processus de synchro
            bool jobOk = await SyncTablesAsync(serviceProvider, tableInfos, dbDest, progress, cancellationToken);

            // Compactage de la BD pour laisser un peu de place pour un meilleur fonctionnement
            await dbDest.CompactDatabaseAsync(DatabaseShrinkMode.NotTruncated, 10800, 
                                              progress, cancellationToken);

            // The return value comes from SyncTablesAsync alone. Compaction runs after it even
            // when jobOk is false, and it can only affect the outcome by throwing.
            return jobOk;
        }
        finally
        {
            // Runs on both the normal and the exception path, releasing the destination worker
            // once compaction has finished or an exception has left the try.
            dbDest?.Dispose();
        }
    }
}
