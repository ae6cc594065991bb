/*
 * Copies whole SQL Server tables from a source database into a destination worker's database, one
 * element group at a time, then copies MajIC run statistics for each element. SyncTablesAsync
 * groups the tables by element id and asks CheckIfSyncNeededAsync whether the destination is
 * behind. For each group it truncates and bulk copies every table in one transaction, then updates
 * the element, table and instruction rows in a second transaction. A failing group is logged and
 * makes the overall result false, but the remaining groups still run. SynchronizeTiersAsync
 * applies this to the TIERS table and then compacts the destination.
 */
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using GallaTor.Monitoring;
using GallaTor.Objets.Core;
using Lordaren.Core.Data;
using Lordaren.InfraElevage.JobProcessing;
using Lordaren.InfraElevage.Process.DataModels;
using Lordaren.InfraElevage.MajIC.Repositories;
using Lordaren.InfraElevage.MajIC.StrongIds;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using GallaTor.Extensions;

namespace Lordaren.Apps.JobRunner.Jobs;

/// <summary>
/// Derived jobs build a TableInfo list and pass it, together with a destination worker they own, to
/// SyncTablesAsync; this class adds no fields of its own.
/// </summary>
public abstract class BaseSyncJob : BaseJobDefinition
{
	#region Constructeurs
	
	protected BaseSyncJob(JobType jobType) : base(jobType)
	{
	}
	
	#endregion
	
	#region Méthodes
	#region Méthodes protégées
	
	/// <summary>
	/// Uses InterServicesOld as the destination and copies TIERS from InterServicesNew under
	/// element id 0, so the up-to-date check always says yes and no metadata step runs. Compaction
	/// runs even when the copy returned false, but not when an exception escapes.
	/// </summary>
	protected async Task<bool> SynchronizeTiersAsync(IServiceProvider serviceProvider, TickProgress progress,
                                                     CancellationToken cancellationToken = default)
	{
		IDbStore dbStore = serviceProvider.GetRequiredService<IDbStore>();
		// The finally block disposes this worker even if the sync or the compaction throws.
		SqlServerDapperWorker? dbDestInterServices = dbStore.NewWorker<SqlServerDapperWorker>(LordarenDatabases.InterServicesOld);
		
		try
		{
			List<TableInfo> tables =
			[
				new(LordarenDatabases.InterServicesNew, "dbo", "TIERS", 0, false),
			];
			
			// Failures inside the group are caught and logged by SyncTablesAsync, so they come
			// back here as false rather than as an exception.
			bool jobOk = await this.SyncTablesAsync(serviceProvider, tables, dbDestInterServices, progress, cancellationToken);
			await dbDestInterServices.CompactDatabaseAsync(DatabaseShrinkMode.TrimFile, 900, progress,
				cancellationToken: cancellationToken);
			
			return jobOk;
		}
		finally
		{
			dbDestInterServices?.Dispose();
		}
	}
	
	/// <summary>
	/// Returns true only if no group failed; groups skipped as already up to date leave the result
	/// unchanged. The caller keeps ownership of dbDest and must dispose it.
	/// </summary>
	protected async Task<bool> SyncTablesAsync(IServiceProvider serviceProvider, List<TableInfo> tables,
                                               SqlServerDapperWorker dbDest, TickProgress progress,
                                               CancellationToken cancellationToken = default)
	{
		bool result = true;
		
		// Les éléments ont déjà été ordonnés avant l'appel à cette méthode.
		foreach (IGrouping<int, TableInfo> tbGrp in tables.GroupBy(static tb => tb.ElementId))
		{
			int eltId = tbGrp.Key;
			// Declared outside the try so the catch can roll back whichever transaction is open at
			// the moment of the exception.
			Guid transactionId = Guid.Empty;
			// Set by any table in the group that copied successfully. If a later table fails, the
			// flag stays set, so the shrink below still runs after the rollback.
			bool shrinkDatabase = false;
			
			progress?.Report();
			
			try
			{
				// Undefined means the element was not found in the repository. False means the V5
				// date is not earlier than the V6 one, so the group is skipped.
				TriState eltSyncState = await this.CheckIfSyncNeededAsync(serviceProvider, eltId, cancellationToken);
				
				if (eltSyncState == TriState.Undefined)
				{
					this.Logger?.LogError("Annulation de la synchronisation de l'élément '{EltId}' suite à une erreur.", eltId);
					result = false;
					continue;
				}
				if (eltSyncState == TriState.False)
				{
					this.Logger?.LogInformation("L'élément '{EltId}' est déjà synchronisé entre la V5 et la V6.", eltId);
					continue;
				}
				
				// Opened before the first TRUNCATE so that a rollback covers the truncates and
				// copies already done through dbDest for this group.
				transactionId = dbDest.BeginTransaction();
				
				this.Logger?.LogInformation("Début de synchronisation des données de l'élément '{EltId}'.", eltId);
				
				List<TableInfo> tablesToSync = tbGrp.ToList();
				bool jobSynced = true;
				
				foreach (TableInfo tbInfo in tablesToSync)
				{
					// Stops at the first failing table, so the tables after it in the group are
					// neither truncated nor copied.
					if (await this.SyncTableAsync(tbInfo, dbDest, progress, cancellationToken) == false)
					{
						jobSynced = false;
						break;
					}
					
					if (tbInfo.ShrinkDatabase)
					{
						shrinkDatabase = true;
					}
				}
				
				if (!jobSynced)
				{
					this.Logger?.LogError("Annulation de la synchronisation des données de l'élément '{EltId}' suite à une erreur.", eltId);
					dbDest.RollbackTransaction(transactionId, progress);
					result = false;
				}
				else
				{
					this.Logger?.LogInformation("Synchronisation des données de l'élément '{EltId}' terminée avec succès.", eltId);
					
					// Data is committed before the metadata step starts, so a later metadata
					// failure rolls back only the metadata; the copied rows stay.
					dbDest.CommitTransaction(transactionId, progress);
					
					transactionId = dbDest.BeginTransaction();
					
					this.Logger?.LogInformation("Début de synchronisation des métadonnées de l'élément '{EltId}'.", eltId);
					
					// Group 0 carries no MajIC element, so its metadata transaction is opened and
					// committed empty.
					if (eltId > 0)
					{
						progress?.Report();
						
						if (!await this.SyncElementMetadataAsync(serviceProvider, dbDest, eltId, cancellationToken))
						{
							jobSynced = false;
						}
					}
					
					if (!jobSynced)
					{
						this.Logger?.LogError("Annulation de la synchronisation des métadonnées de l'élément '{EltId}' suite à une erreur.", eltId);
						dbDest.RollbackTransaction(transactionId, progress);
						result = false;
					}
					else
					{
						this.Logger?.LogInformation("Synchronisation des métadonnées de l'élément '{EltId}' terminée avec succès.",
							eltId);
						dbDest.CommitTransaction(transactionId, progress);
					}
				}
				
				// Shrink si nécessaire.
				if (shrinkDatabase)
				{
					progress?.Report();
					// Waits one minute before compacting. Cancelling during the wait throws, which
					// lands in the catch below and marks the run as failed.
					await Task.Delay(60000, cancellationToken);
					progress?.Report();
					await dbDest.CompactDatabaseAsync(DatabaseShrinkMode.TrimFile, 10800, progress,
						cancellationToken: cancellationToken);
					progress?.Report();
				}
			}
			catch (Exception ex)
			{
				// Rolls back only if a transaction is still open and passes no progress. The loop
				// then moves on to the next group.
				if (dbDest.IsTransactionRunning)
				{
					dbDest.RollbackTransaction(transactionId);
				}
				
				this.Logger?.LogError(ex, "Un exception s'est produite lors de la synchronisation de l'élément '{EltId}'.", eltId);
				
				progress?.Report();
				result = false;
			}
		}
		
		return result;
	}
	
	#endregion
	
	#region Méthodes privées
	
	/// <summary>
	/// Element 0 returns True without touching any database. For other elements, DtMaj is read from
	/// progs.MAJIC_ELEMENTS in EdeOld and compared with the repository's DateMaj.
	/// </summary>
	private async Task<TriState> CheckIfSyncNeededAsync(IServiceProvider serviceProvider, int elementId,
                                                        CancellationToken cancellationToken = default)
	{
		if (elementId == 0)
		{
			return TriState.True;
		}
		
		ElementId eltId = new(elementId);

		// Récupérer l'élément MajIC correspondant.
		IElementsRepository eltsRepo = serviceProvider.GetRequiredService<IElementsRepository>();
		
		IDbStore dbStore = serviceProvider.GetRequiredService<IDbStore>();
		using SqlServerDapperWorker dbEdeV5 = dbStore.NewSelectOnlyWorker<SqlServerDapperWorker>(LordarenDatabases.EdeOld);
		
		var elt = await eltsRepo.GetByIdAsync(eltId);

		if (elt == null)
		{
			this.Logger?.LogError(
				"Impossible de trouver dans la base INFRA_ELEVAGE un élément MajIC dont l'identifiant est '{ElementId}'.", elementId);

			return TriState.Undefined;
		}
		
		const string EltDtMajQuery = """
			SELECT DtMaj 
			FROM progs.MAJIC_ELEMENTS
			WHERE IdElement = @EId;
			""";
		var v5MajDate = await dbEdeV5.ExecuteScalarAsync<DateTime>(EltDtMajQuery, new { eltId.EId }, cancellationToken: cancellationToken);
		DateTime? v6MajDate = elt.DateMaj;
		
		// A V5 date strictly earlier than the V6 date gives True; an equal or later date gives
		// False. A null DateMaj makes the lifted comparison false, so the element counts as
		// already synchronized.
		return v5MajDate < v6MajDate ? TriState.True : TriState.False;
	}
	
	/// <summary>
	/// Returns false only when BulkCopyAsync reports a negative count. Exceptions from TRUNCATE or
	/// the copy propagate to the catch in SyncTablesAsync, which rolls back the group.
	/// </summary>
	private async Task<bool> SyncTableAsync(TableInfo tbInfo, SqlServerDapperWorker dbDest, TickProgress progress,
                                            CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(tbInfo);
		
		// The same schema-qualified name is used for the truncate, the source count and select,
		// and the destination, so both databases must hold the table under the same name.
		string tableName = $"{tbInfo.DestSchema}.{tbInfo.DestTableName}";
		
		this.Logger?.LogInformation("Début de synchronisation de la table {TableName}", tableName);
		
		// Effacer la table + méthodes users (destination).
		this.Logger?.LogDebug("{TableName} => Effacement de la table.", tableName);
		await dbDest.ExecuteAsync($"TRUNCATE TABLE {tableName};", cancellationToken: cancellationToken);
		
		SqlServerQueryBulkCopyParams bkpParams = new()
		{
			SourceDBId = tbInfo.SourceDbId,
			SourceSqlCountCommand = $"SELECT COUNT(*) FROM {tableName};",
			SourceSqlReaderCommand = $"SELECT * FROM {tableName};",
			DestinationTableName = tableName,
			BatchSize = 500,
			NotifyAfter = 2500,
			TimeOut = 0,
			Options = SqlBulkCopyOptions.Default,
		};

		// Without mappings, the worker's default column matching applies.
		if (tbInfo.Mappings != null)
		{
			bkpParams.Mappings = tbInfo.Mappings;
		}
		
		this.Logger?.LogDebug("{TableName} => Début de l'opération BulkCopy.", tableName);

		progress?.Report();
		
		var nbCopied = await dbDest.BulkCopyAsync(bkpParams, progress, cancellationToken);

		progress?.Report();

		// Zero rows copied still counts as success; only a negative count is treated as an error.
		if (nbCopied < 0)
		{
			this.Logger?.LogError("{TableName} => Une erreur s'est produite lors de l'opération BulkCopy.", tableName);
			return false;
		}
		
		this.Logger?.LogDebug("{TableName} => Opération BulkCopy terminée avec succès.", tableName);
		this.Logger?.LogInformation("Synchronisation de la table {TableName} terminée avec succès - {NbEnr} enregistrements ont été copiés.",
			tableName, nbCopied);

		return true;
	}
	
	/// <summary>
	/// Copies DateMaj, NombreEnregistrements and TempsExecution from the repository into the
	/// destination's progs tables for the element, each of its tables and each table's
	/// instructions. Every UPDATE must hit exactly one row. Any mismatch, a missing element, or an
	/// empty table or instruction list returns false and leaves the rollback to the caller.
	/// </summary>
	private async Task<bool> SyncElementMetadataAsync(IServiceProvider serviceProvider, SqlServerDapperWorker dbDest, int elementId,
                                                      CancellationToken cancellationToken = default)
	{
		// Dépôts et workers.
		IElementsRepository eltsRepo = serviceProvider.GetRequiredService<IElementsRepository>();
		ITablesRepository tblRepo = serviceProvider.GetRequiredService<ITablesRepository>();
		IInstructionsRepository instrRepo = serviceProvider.GetRequiredService<IInstructionsRepository>();
		
		this.Logger?.LogInformation("Début de synchronisation des métadonnées MajIC pour l'élément '{ElementId}'.", elementId);
		
		// Récupérer l'élément MajIC correspondant.
		ElementId eltId = new(elementId);
		var elt = await eltsRepo.GetByIdAsync(eltId, cancellationToken);
		
		if (elt == null)
		{
			this.Logger?.LogError("Impossible de trouver dans la base INFRA_ELEVAGE un élément MajIC dont l'identifiant est '{ElementId}'.",
				elementId);
			
			return false;
		}
		
		const string EltUpQuery =
			"""
			UPDATE progs.MAJIC_ELEMENTS
			                 SET DtMaj = @DateMaj, NbEnr = @NombreEnregistrements, TpsExec = @TempsExecution
			                 WHERE IdElement = @EId;
			""";
		
		// Dapper binds @DateMaj, @NombreEnregistrements and @TempsExecution from the anonymous
		// object's property names; EId is named explicitly.
		var nbEltUpdated =
			await dbDest.ExecuteAsync(
				EltUpQuery.Flatten(),
				new
				{
					EId = elt.Id.EId,
					elt.DateMaj,
					elt.NombreEnregistrements,
					elt.TempsExecution
				}, cancellationToken: cancellationToken);
		
		// Zero rows means the destination has no row for this element, and more than one means the
		// id is duplicated; both abort the metadata transaction.
		if (nbEltUpdated != 1)
		{
			this.Logger?.LogError("La synchronisation des informations de l'élément MajIC '{ElementId}' ne s'est pas déroulée correctement.", elementId);
			return false;
		}
		
		// Synchroniser les tables MajIC.
		var tables = await tblRepo.GetAllByElementAsync(eltId, cancellationToken);
		if (tables == null || tables.Count == 0)
		{
			this.Logger?.LogError("Impossible de trouver dans la base INFRA_ELEVAGE des tables rattachées à l'élément MajIC dont l'identifiant est '{ElementId}'.", elementId);
			return false;
		}
		
		foreach (var tbl in tables)
		{
			const string TblUpQuery = """
				UPDATE progs.MAJIC_TABLES
				                 SET DtMaj = @DateMaj, NbEnr = @NombreEnregistrements, TpsExec = @TempsExecution
				                 WHERE IdTable = @TId;
				""";
			
			// Each table row is updated before its instructions, and the first failure stops the
			// remaining tables as well.
			var nbTblUpdated = await dbDest.ExecuteAsync(TblUpQuery.Flatten(), new
			                                                          {
				                                                          TId = tbl.Id.TId,
				                                                          tbl.DateMaj,
				                                                          tbl.NombreEnregistrements,
				                                                          tbl.TempsExecution
			                                                          }, cancellationToken: cancellationToken);
			
			if (nbTblUpdated != 1)
			{
				this.Logger?.LogError("La synchronisation des informations de la table MajIC '{Id}' ne s'est pas déroulée correctement.", tbl.Id);
				return false;
			}
			
			// Synchroniser les instructions des tables.
			var instructions = await instrRepo.GetAllByTableAsync(tbl.Id, cancellationToken);
			// A table with no instructions is treated as an error, not as nothing to copy.
			if (instructions == null || instructions.Count == 0)
			{
				this.Logger?.LogError("Impossible de trouver dans la base INFRA_ELEVAGE des instructions rattachées à la table MajIC dont l'identifiant est '{Id}'.", tbl.Id);
				return false;
			}
			
			foreach (var instr in instructions)
			{
				const string InsUpQuery =
					"""
					UPDATE progs.MAJIC_INSTRUCTIONSQL
					                      SET DtMaj = @DateMaj, NbEnr = @NombreEnregistrements, TpsExec = @TempsExecution
					                      WHERE ((CdTable = @TId) AND (Ordre = @Ordre));
					""";
				
				// An instruction is identified by its table id and its Ordre, so both are bound
				// into the WHERE clause.
				var nbInsUpdated =
					await dbDest.ExecuteAsync(
						InsUpQuery.Flatten(),
						new
						{
							TId = tbl.Id.TId,
							instr.Ordre,
							instr.DateMaj,
							instr.NombreEnregistrements,
							instr.TempsExecution
						}, cancellationToken: cancellationToken);
				
				if (nbInsUpdated != 1)
				{
					this.Logger?.LogError("La synchronisation des informations de l'instruction MajIC pour la table '{Id}' et le numéro d'ordre '{Ordre}' ne s'est pas déroulée correctement.", tbl.Id, instr.Ordre);
					return false;
				}
			}
		}
		
		this.Logger?.LogInformation("Synchronisation des données MajIC pour l'élément '{ElementId}' terminée avec succès.", elementId);
		
		return true;
	}
	#endregion
	#endregion
	
	#region Types internes
	/// <summary>
	/// ElementId 0 skips the up-to-date check and the metadata copy. ShrinkDatabase triggers the
	/// wait and compaction after its group, and null Mappings keeps the default column matching.
	/// </summary>
	protected sealed record TableInfo(DBId SourceDbId, string DestSchema, string DestTableName, int ElementId = 0, bool ShrinkDatabase = false,
	                                  List<SqlBulkCopyColumnMapping>? Mappings = null);
	#endregion
}
