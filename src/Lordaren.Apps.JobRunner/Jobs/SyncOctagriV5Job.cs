/*
 * Copies a fixed list of tables from the newer inter-services database into the older one, re-runs
 * a stored procedure that refreshes technical identifiers for each of several accounting codes,
 * then compacts the destination. ProcessJobAsync runs SynchronizeAsync and then
 * SynchronizeTiersAsync in sequence, and turns their two boolean outcomes into a single success or
 * error result.
 */
#pragma warning disable CS1591

using System;
using System.Buffers;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using System.Net.Mime;
using System.Threading;
using System.Threading.Tasks;

using GallaTor.Data;
using GallaTor.Data.PostgreSql;
using GallaTor.Data.SqlServer;
using GallaTor.Domain.Authorization.StrongIds;
using GallaTor.Monitoring;

using Lordaren.Core.Data;
using Lordaren.InfraElevage.Data;
using Lordaren.InfraElevage.JobProcessing;
using Lordaren.InfraElevage.Process;
using Lordaren.InfraElevage.Process.DataModels;
using Lordaren.InfraElevage.Process.StrongIds;

using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Serilog.Context;

namespace Lordaren.Apps.JobRunner.Jobs;

/// <summary>
/// Le traitement de synchronisation des tables OCTAGRI pour la V5.
/// </summary>
public partial class SyncOctagriV5Job : BaseSyncJob
{
	public SyncOctagriV5Job() : base(
		JobType.Create(new JobTypeId(501), 10,
			"Synchronisation des tables OCTAGRI pour la V5.",
			"Synchronise les tables OCTAGRI de la V6 vers la V5 en attendant la migration définitive."))
	{

	}

	protected override async Task<JobResult> ProcessJobAsync(IServiceProvider serviceProvider, UserId userId, string jobOptions, TickProgress progress, CancellationToken cancellationToken = default)
	{
		// Tags every log entry from this run with a fresh GUID so one execution can be told apart
		// from another; the property is removed when the method exits.
		using var ltask = LogContext.PushProperty("TaskInfo", $"(Sync OCTAGRI to V5:{Guid.NewGuid()})");

		var jobOk = true;

		// Both steps always run: a false from the first only marks the job as failed and does not
		// skip the second.
		if(!await this.SynchronizeAsync(serviceProvider, progress, cancellationToken)) jobOk = false;
		if(!await this.SynchronizeTiersAsync(serviceProvider, progress, cancellationToken)) jobOk = false;

		string message;
		JobResultCode jobResultCode;
		if(jobOk)
		{
			message = $"Le processus de synchronisation des tables OCTAGRI vers la V5 s'est terminé avec succès.";
			jobResultCode = JobResultCode.Success;
			this.LogInformation(message);
		}
		else
		{
			message = $"Le processus de synchronisation des tables OCTAGRI vers la V5 a rencontré un certain nombre d'erreurs.";
			jobResultCode = JobResultCode.Error;
			this.LogError(message);
		}

		return new JobResult(jobResultCode, message);
	}

	/// <summary>
	/// Returns only the outcome of the table copy; failures in the stored procedure or the
	/// compaction surface as exceptions rather than as false.
	/// </summary>
	private async Task<bool> SynchronizeAsync(IServiceProvider serviceProvider, TickProgress progress, CancellationToken cancellationToken = default)
	{
		var dbStore = serviceProvider.GetRequiredService<IDbStore>();

		// The destination worker is opened before the try block so that the finally clause
		// releases it on every path, exceptions included.
		var dbDest = dbStore.NewWorker<SqlServerDapperWorker>(LordarenDatabases.InterServicesOld);
		try
		{
			// The source is passed as a database identifier to each TableInfo and is never opened
			// directly here.
			var dbSrc = LordarenDatabases.InterServicesNew;

			var tables = new List<TableInfo>()
			{
				new TableInfo(dbSrc, "octave", "ACTOR"),
				new TableInfo(dbSrc, "octave", "ADRESSE"),
				new TableInfo(dbSrc, "octave", "BAF"),
				new TableInfo(dbSrc, "octave", "ENTERPRISE"),
				new TableInfo(dbSrc, "octave", "LIEUGEOGRAPHIQUE"),
				new TableInfo(dbSrc, "octave", "LOCATION"),
				new TableInfo(dbSrc, "octave", "OPPORTUNITY"),
				new TableInfo(dbSrc, "octave", "PRODUCT"),
				new TableInfo(dbSrc, "octave", "TARIF_PRODUIT"),
				new TableInfo(dbSrc, "octave", "SUIVI_MAJ"),
			};

			var jobOk = await this.SyncTablesAsync(serviceProvider, tables, dbDest, progress, cancellationToken);

			var comptaAEvaluer = new List<ComptaInfo>()
			{
				new ComptaInfo("CAR", new DateTime(2014, 1, 1)),
				new ComptaInfo("CAI", new DateTime(2015, 12, 1)),
				new ComptaInfo("C57", new DateTime(2022, 1, 1)),
				new ComptaInfo("C52", new DateTime(2022, 1, 1)),
			};
			// Runs one at a time, each awaited, with its code and start date bound as the
			// procedure's parameters; the first exception stops the remaining codes.
			foreach(var compta in comptaAEvaluer)
			{
				LogInfo_ReevaluateProducts(this.Logger, compta.CdComptabilite);
				await dbDest.ExecuteAsync("dbo.sp_Refresh_TARIF_IdentifiantTechnique", new { CdComptabilite = compta.CdComptabilite, DtDebOctave = compta.DtDebOctave },
					commandType: CommandType.StoredProcedure, cancellationToken: cancellationToken);
			}

			// Runs last, so it compacts the database after all copies and refreshes are done.
			await dbDest.CompactDatabaseAsync(DatabaseShrinkMode.Truncate, 900, progress, cancellationToken);

			return jobOk;
		}
		finally
		{
			dbDest?.Dispose();
		}
	}

	[LoggerMessage(
		Level = LogLevel.Information,
		Message = "Réévalution des identifiants techniques pour les produits de la comptabilité '{CdComptabilite}'.")]
	private static partial void LogInfo_ReevaluateProducts(ILogger logger, string cdComptabilite);

	/// <summary>
	/// Pairs an accounting code with the start date passed to the refresh procedure.
	/// </summary>
	private sealed record ComptaInfo(string CdComptabilite, DateTime DtDebOctave);
}
