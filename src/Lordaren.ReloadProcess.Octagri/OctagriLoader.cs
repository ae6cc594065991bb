/*
 * Refreshes a fixed list of tables in the Elevage SQL Server database from the OctagriProd
 * PostgreSQL database, then rebuilds the cheptel anomaly list. ReloadAsync walks the table list.
 * For each table, a ReloadDataBag fixes the change date to query from, a per-table Reload_* method
 * builds a SELECT filtered on that date, and FillSourceTableFromOctagriAsync copies the result
 * rows into in-memory DataTables. The bag then gathers truncate or delete commands plus post-load
 * stored procedure calls, and InternalMainTableReloadAsync runs them around two bulk copies inside
 * one transaction per table. A failing table rolls back only its own transaction, but any failure
 * skips the anomaly step.
 */
using System.Data;
using GallaTor.Data;
using GallaTor.Data.PostgreSql;
using GallaTor.Data.SqlServer;
using GallaTor.Extensions;
using Lordaren.Belterex.Repositories;
using Lordaren.Core.Data;
using Lordaren.Core.StrongIds;
using Lordaren.Elevage.Ipg.Entities;
using Lordaren.Elevage.Ipg.Repositories;
using Lordaren.Elevage.Octagri;
using Lordaren.ReloadProcess.Octagri.Entities;
using Lordaren.ReloadProcess.Octagri.Repositories;
using Lordaren.ReloadProcess.Octagri.StrongIds;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog.Context;

namespace Lordaren.ReloadProcess.Octagri;

// Cette classe a été pensée pour que l'objet soit utilisé avec l'injection de dépendances
public sealed class OctagriLoader
{
	#region Paramètres de cette classe
	// Id de chambre en dur pour les requêtes SQL à OCTAGRI
	private const string IdCA52GrandEst = "003f650001984d8a";
	/// <summary>
	/// Fixed identifiers used as literal filter values in the LIENCODEANALYTIQUE, PRODUCT and
	/// TARIF_PRODUIT queries, where all three appear together. IdCARAGrandEst on its own is also
	/// the filter value passed for OPPORTUNITY.
	/// </summary>
	private const string IdCARAGrandEst = "003f6500019683ca";
	private const string IdCDA57GrandEst = "003f65000004e7c4";
	#endregion

	#region Champs privés
	/// <summary>
	/// Receives every progress, warning and error message. The Entete1 and Entete2 properties
	/// pushed through Serilog's LogContext tag these messages with the current table and address
	/// type.
	/// </summary>
	private readonly ILogger _logger;
	/// <summary>
	/// Resolves IDbStore and the repositories on demand. Each table reload asks it for fresh
	/// database workers instead of keeping connections in fields, so no connection outlives one
	/// table.
	/// </summary>
	private readonly IServiceProvider _serviceProvider;
	#endregion

	#region Rechargement ACTOR et BAF

	/// <summary>
	/// Fetches ACTOR rows changed after the bag's reference date that have a non-null actname, into
	/// the main DataTable. Returns the row count, or -1 when the fetch failed. The cancellation
	/// token parameter is not used; the fetch takes the bag's token instead.
	/// </summary>
	private async Task<int> Reload_ActorAsync(ReloadDataBag bag, CancellationToken cancellationToken)
	{
		// In a total reload this is the bag's fixed sentinel date, so the date filter admits every
		// row. In an incremental reload it is the latest modification date recorded for this
		// table, formatted with the PostgreSQL worker's date format.
		string dtRechargement = bag.GetLastModifForOctagriSqlCommand();

		// Every column alias must match a column name of the octagri.ACTOR target DataTable,
		// because the rows are copied into it by column name. NomPrenom is filled with a constant
		// '?' here.
		string sqlOctagri = @"SELECT actid AS ActId, 
                                  actname AS ActName, 
                                  actfstname AS ActFstName, 
                                  actcode AS ActCode, 
                                  actfunction AS ActFunction, 
                                  actmail AS ActMail, 
                                  actwinlogin AS ActWinLogin,
                                  '?' AS NomPrenom,
                                  actcreid AS ActCreId, 
                                  actcrdt AS ActCrDt, 
                                  actmodid AS ActModId, 
                                  actupd AS ActUpD,
                                  actnumemployee AS ActNumEmployee,
                                  actlogin AS ActLogin
                           FROM public.actor 
                           WHERE ((actupd>'{0}') AND (actname is not NULL));";
		// Substitutes the formatted date into the {0} placeholder inside the quoted comparison
		// against actupd.
		sqlOctagri = sqlOctagri.ToFormat(dtRechargement);

		int nbEnr = await FillSourceTableFromOctagriAsync(bag, TableToLoad.Main, sqlOctagri);
		// A negative count means the fetch itself failed. It is reported as -1 so
		// TableReloadFromOctagriAsync stops before adding any clean-up or tracking command.
		if (nbEnr < 0)
			return -1;

		// The post-reload procedure is queued only when at least one actor came back. With zero
		// rows, only the tracking update (and in a total reload the truncate) runs for this table.
		if (nbEnr > 0)
			bag.PostLoadCommands.Add("EXEC octagri.sp_PostReload_ACTOR;");

		return nbEnr;
	}

	/// <summary>
	/// Fetches BAF rows changed after the reference date whose bf_numref starts with either of the
	/// two given prefixes. Status and payment-mode labels are joined in from refvalues.
	/// TableReloadFromOctagriAsync passes "CARA" and "CIA67". No post-load procedure is queued for
	/// this table.
	/// </summary>
	private async Task<int> Reload_BafAsync(ReloadDataBag bag, string prefixeChambre1, string prefixeChambre2, CancellationToken cancellationToken)
	{
		string dtRechargement = bag.GetLastModifForOctagriSqlCommand();
		string sqlOctagri = @"SELECT b.bf_id AS BfId,
                                  b.bf_creid AS BfCreId,
                                  b.bf_modid AS BfModId,
                                  b.bf_crdt AS BfCrDt,
                                  b.bf_upd AS BfUpd,
                                  b.bf_codeid AS BfCodeId,
                                  b.bf_numcde AS BfNumCde,
                                  b.bf_datecrbl AS BfDateCrBl,
                                  b.bf_statutid AS BfStatutId,
                                  st.refte1 AS StatutLibelle,
                                  b.bf_montantht AS BfMontantHT,
                                  b.bf_montantttc AS BfMontantTTC,
                                  b.bf_datesaisie AS BfDateSaisie,
                                  b.bf_datemaj AS BfDateMaj,
                                  b.bf_montantrecette AS BfMontantRecette,
                                  b.bf_montantencaissement AS BfMontantEncaissement,
                                  b.bf_encours AS BfEnCours,
                                  b.bf_numbaf AS BfNumBaf,
                                  b.bf_edep AS BfEdeP,
                                  b.bf_numref AS BfNumRef,
                                  b.bf_modepmt AS BfModePmt,
                                  pm.refte1 AS ModePmtLibelle,
                                  b.bf_codetpent AS BfCodeTpEnt,
                                  b.bf_codetpper AS BfCodeTpPer,
                                  b.bf_techidqualiac AS BfTechIdQualiac,
                                  b.bf_montantavoir AS BfMontantAvoir
                           FROM public.baf_ b 
                           LEFT JOIN public.refvalues pm ON (b.bf_modepmt = pm.refid) 
                           LEFT JOIN public.refvalues st ON (b.bf_statutid = st.refid) 
                           WHERE ((b.bf_upd>'{0}') AND ((b.bf_numref like '{1}%') OR (b.bf_numref like '{2}%')));";
		// Fills {0} with the date and {1} and {2} with the prefixes. Each prefix is followed by a
		// LIKE wildcard, so "CARA" matches any bf_numref that begins with CARA.
		sqlOctagri = sqlOctagri.ToFormat(dtRechargement, prefixeChambre1, prefixeChambre2);

		int nbEnr = await FillSourceTableFromOctagriAsync(bag, TableToLoad.Main, sqlOctagri);
		if (nbEnr < 0)
			return -1;

		return nbEnr;
	}

	#endregion

	#region Constructeur de la classe

	/// <summary>
	/// Only the service provider is null-checked; the logger is stored as given. The class keeps no
	/// per-run state, so one instance can serve successive reloads.
	/// </summary>
	public OctagriLoader(IServiceProvider serviceProvider, ILogger logger)
	{
		ArgumentNullException.ThrowIfNull(serviceProvider);

		_logger = logger;
		_serviceProvider = serviceProvider;
	}

	#endregion

	#region Méthodes publiques

	/// <summary>
	/// Public entry point. It runs the table reloads first and the anomaly regeneration only if
	/// every table succeeded. Any exception that escapes either step is logged as critical and
	/// turned into false, so callers only ever see a boolean.
	/// </summary>
	public async Task<bool> ReloadAsync(ModeRechargementOctagri modeRechargement, CancellationToken cancellationToken)
	{
		_logger.LogInformation("Démarrage d'un rechargement d'OCTAGRI - Mode : {modeRechargementOctagri}", modeRechargement);

		try
		{
			bool success;

			// Returns false when the mode is NonDefini or when at least one table failed. Tables
			// that succeeded stay committed even then.
			success = await InternalMainReloadAsync(modeRechargement, cancellationToken);

			// Anomalies are recomputed only on top of a fully successful reload, so they are never
			// built from a partly refreshed set of tables.
			if (success)
				success = await RegenerateAnomaliesCheptelOctagriAsync(cancellationToken);
			
			if (success) 
			{
				_logger.LogInformation("Le rechargement d'OCTAGRI s'est terminé avec succès.");

				return true;
			}
			else 
			{
				_logger.LogInformation("Le rechargement d'OCTAGRI a échoué.");

				return false;
			}

		}
		catch (Exception e)
		{
			// Catches whatever escapes both steps, including exceptions from resolving services.
			// The exception object is passed along so the stack trace reaches the log, not just
			// the message.
			_logger.LogCritical(e, "Une exception s'est produite dans le cadre d'un rechargement OCTAGRI : {Message}", e.Message);
			return false;
		}
	}

	#endregion

	#region Méthodes privées

	/// <summary>
	/// Per-column adjustment applied to every value copied from the source rows, matched on the
	/// upper-cased column name. ENTNUMDET strings are normalised to a form without the leading FR.
	/// Null values in the three BAF amount columns become 0. Every other value, including DBNull,
	/// is returned unchanged.
	/// </summary>
	private static object EvaluerCasParticuliers(object val, string columnName)
	{
		object retour = val;
		var colName = columnName.ToUpperInvariant();

		switch (colName)
		{
			// Example: "123456" becomes "FR123456", then "FR0123456", and finally "0123456".
			// "FR123" becomes "FR0123" and then "0123". "FR0123" skips both prefix steps and gives
			// "0123". Empty strings and non-string values pass through untouched.
			case "ENTNUMDET":
				// 2021-07-06 Problème sur certains chargement
				// Les valeurs remontent sans "FR0", elle faut donc en rajouter
				if (val is string entnumdet && !string.IsNullOrEmpty(entnumdet))
				{
					// The StartsWith checks ignore case, whereas Replace is ordinal and
					// case-sensitive.
					if (!entnumdet.StartsWith("FR", StringComparison.OrdinalIgnoreCase))
						entnumdet = "FR" + entnumdet;

					// Replace acts on every occurrence of "FR" in the string, not only the prefix.
					if (!entnumdet.StartsWith("FR0", StringComparison.OrdinalIgnoreCase))
						entnumdet = entnumdet.Replace("FR", "FR0");

					// Le ENTNUMDET doit être sans "FR"
					retour = entnumdet.Replace("FR", string.Empty);
				}
				break;

			// The column names arrive in upper case after ToUpperInvariant, so the aliases
			// BfMontantHT, BfMontantTTC and BfEnCours from the BAF query land here.
			case "BFMONTANTHT":
			case "BFMONTANTTTC":
			case "BFENCOURS":
				// 2023-12-26 Problème sur certains chargement
				// La valeur est parfois à NULL alors la colonne est obligatoire
				if (val == DBNull.Value)
					retour = 0;
				break;

			default:
				break;
		}

		return retour;
	}

	/// <summary>
	/// Rebuilds the cheptel anomaly list for the active cheptels returned for the department
	/// constant. Each cheptel id goes through TiersBelterexOctagriChecker, which is given the set
	/// of anomalies marked to ignore. Every failed check is turned into an AnoChepOctagri and
	/// inserted in one batch. Returns false when the id list is empty or missing, or when the
	/// insert fails; returns true when nothing is detected, without writing.
	/// </summary>
	private async Task<bool> RegenerateAnomaliesCheptelOctagriAsync(CancellationToken cancellationToken)
	{
		var cheptelsRepo = _serviceProvider.GetRequiredService<ICheptelsRepository>();
		var anoRepo = _serviceProvider.GetRequiredService<IAnoCheptOctagriRepository>();

		// Objet de vérification des fiches tiers
		var checker = new TiersBelterexOctagriChecker(_serviceProvider);

		// Récupérer la liste des tiers en Alsace
		var idCheptels = await cheptelsRepo.GetAllActifsIdAsync(GallaTor.Objets.References.Departement.DepartementBasRhin, cancellationToken);

		// An empty list is treated as a loading failure rather than as "nothing to check", so
		// ReloadAsync reports the whole run as failed.
		if (idCheptels is null || idCheptels.Count == 0)
		{
			_logger.LogError("Génération des anomalies cheptels/Octagri : La liste des cheptels actifs en Alsace est vide ou n'a pas pu être chargée correctement.");
			return false;
		}

		_logger.LogInformation("Génération des anomalies cheptels/Octagri : Début du traitement.");

		// Récupérer les anomalies "à ignorer"
		var anoIgnore = await anoRepo.GetAllByStatutAsync('X', cancellationToken);
		// Anomalies with status 'X' are loaded into a set keyed by id and code, which the checker
		// uses to skip them. A null or empty result simply leaves the set empty.
		var anoIgnoreSet = new AnomalieTiersSet();
		if (anoIgnore is not null && anoIgnore.Count > 0)
			foreach (var it in anoIgnore)
				anoIgnoreSet.Add(it.Id, it.CodeAnomalie);

		// Dictionary des anomalies détectées
		var dicAno = new Dictionary<Lordaren.Elevage.Ipg.StrongIds.AnoChepOctagriId, AnoChepOctagri>();

		// Pour chaque tiers de la liste, construire l'objet de vérification et le tester
		TiersOctagriCheckResult checkResult;
		AnoChepOctagri tempAno;
		// Cheptels are checked one after another, each with an awaited call. The run time
		// therefore grows linearly with the number of active cheptels.
		foreach (var idCheptel in idCheptels)
		{
			// Objet de vérification des fiches tiers
			checkResult = await checker.CheckTiersAsync((TiersId)idCheptel, anoIgnoreSet, cancellationToken);

			if (!checkResult.Passed)
			{
				tempAno = AnoChepOctagri.Create(checkResult);
				// TryAdd keeps the first anomaly when two checks produce the same anomaly id;
				// later duplicates are dropped silently instead of throwing.
				dicAno.TryAdd(tempAno.Id, tempAno);
			}
		}

		// Si aucune anomalie n'a été détectée, on peut terminer immédiatement
		if (dicAno.Count == 0)
			return true;

		// Sinon, enregistrer les anomalies détectées
		var success = await anoRepo.InsertManyAsync(dicAno.Values, cancellationToken);

		// The insert is a single call over all detected anomalies, so either it succeeds as a
		// whole from this method's point of view or the method reports failure.
		if (!success)
		{
			_logger.LogError("Génération des anomalies cheptels/Octagri : Une erreur s'est produite dans l'enregistrement des anomalies.");
			return false;
		}

		_logger.LogInformation("Génération des anomalies cheptels/Octagri : Traitement terminé avec succès - {Count} anomalies détectées.", dicAno.Count);

		return true;
	}

	/// <summary>
	/// Reloads the listed tables in list order. Each tuple holds the tracking id (also the table
	/// name), the primary key column used for incremental deletes, and the table type that selects
	/// which rows of octagri.ADRESSE belong to it. Tables typed None have no addresses.
	/// </summary>
	private async Task<bool> InternalMainReloadAsync(ModeRechargementOctagri modeRechargement, CancellationToken cancellationToken)
	{
		// Validateur de donneés
		if (modeRechargement == ModeRechargementOctagri.NonDefini)
			return false;

		// Liste des tables à recharger d'Octagri
		var octagriTableToReload = new List<Tuple<SuiviMajOctagriId, string, OctagriTableType>>
									{
										new (new SuiviMajOctagriId("ACTOR"), "ActId", OctagriTableType.None),
										new (new SuiviMajOctagriId("ENTERPRISE"), "EntId", OctagriTableType.Tiers),
										new (new SuiviMajOctagriId("LOCATION"), "LocId", OctagriTableType.Cheptel),
										new (new SuiviMajOctagriId("LIEUGEOGRAPHIQUE"), "LgId", OctagriTableType.Epci),
										new (new SuiviMajOctagriId("LIENCODEANALYTIQUE"), "LaId", OctagriTableType.None),
										new (new SuiviMajOctagriId("PRODUCT"), "PrdId", OctagriTableType.None),
										new (new SuiviMajOctagriId("TARIF_PRODUIT"), "TpId", OctagriTableType.None),
										new (new SuiviMajOctagriId("OPPORTUNITY"), "OppId", OctagriTableType.None),
										new (new SuiviMajOctagriId("BAF"), "BfId", OctagriTableType.None),
									};

		// Counts failed tables. A failure does not stop the loop, so later tables are still
		// attempted.
		int nbKo = 0;
		foreach (var it in octagriTableToReload)
		{
			// Every log line written while this table is processed carries the Entete1 property.
			// Inner scopes push a longer Entete1 that overrides it for their own duration.
			using (LogContext.PushProperty("Entete1", $"[Table {it.Item1}] "))
			{
				_logger.LogInformation("Début de la procédure de rechargement.");

				// Récupérer les données depuis OCTAGRI
				try
				{
					// Each table gets its own worker, bag and transaction inside this call. No
					// state carries over from one table to the next.
					var tempOK = await InternalMainTableReloadAsync(it.Item1, it.Item2, it.Item3, modeRechargement, cancellationToken);
					if (!tempOK)
					{
						nbKo++;
						_logger.LogError("Une erreur s'est produite au niveau de la procédure de rechargement de cette table.");
					}
					else
						_logger.LogInformation("La procédure de rechargement s'est terminée avec succès.");
				}
				catch (Exception e)
				{
					// An exception from one table is contained here. It counts as a failure
					// exactly like a false result.
					nbKo++;
					_logger.LogError(e, "Une exception inattendue s'est produite au niveau de la procédure de rechargement de cette table.");
				}
			}
		}

		// True only if all tables succeeded. With nine tables, one failure makes the result false
		// even though the other eight are committed.
		return nbKo == 0;
	}

	/// <summary>
	/// Reloads one table. It first fetches the source rows and builds all commands through the bag,
	/// then applies everything to Elevage in one transaction. The order inside the transaction is:
	/// pre-load commands (truncate or keyed deletes), bulk copy of the main rows, bulk copy of the
	/// address rows, then post-load commands ending with the tracking update. Any failing step
	/// rolls the whole table back.
	/// </summary>
	private async Task<bool> InternalMainTableReloadAsync(SuiviMajOctagriId tableName, string pkName, OctagriTableType tableType, ModeRechargementOctagri modeRechargement, CancellationToken cancellationToken)
	{
		// Validateur de donneés
		if (modeRechargement == ModeRechargementOctagri.NonDefini)
		{
			_logger.LogError("InternalMainTableReloadAsync() : Le mode de rechargement n'est pas initialisé.");
			return false;
		}

		// The Elevage worker is disposed when the method returns, after the commit or rollback.
		using var dbElevage = _serviceProvider.GetRequiredService<IDbStore>().NewWorker<SqlServerDapperWorker>(LordarenDatabases.Elevage, 0);
		if (dbElevage == null)
			return false;

		// Remplissage de la table de chargement des données d'OCTAGRI
		var reloadBag = new ReloadDataBag(_serviceProvider, tableName, pkName, tableType, modeRechargement, cancellationToken);
		using (LogContext.PushProperty("Entete1", $"[Table {tableName.Id}] Récupération des données d'OCTAGRI - "))
		{
			// Source rows are fetched before the transaction is opened, so the target database is
			// not locked while the source database is queried.
			var resLoad = await TableReloadFromOctagriAsync(reloadBag, cancellationToken);
			if (!resLoad)
			{
				_logger.LogError("La récupération des données a échoué.");
				return false;
			}
			else if (!reloadBag.HasData)
			{
				_logger.LogWarning("Aucune donnée n'a été récupérée pour cette table.");
				return false;
			}
		}

		// Exécution des instructions SQL
		using (LogContext.PushProperty("Entete1", $"[Table {tableName.Id}] Exécution des commandes SQL de rechargement - "))
		{
			// Connection à la base ELEVAGE et ouverture d'une transaction
			var total = reloadBag.NbActions;
			_logger.LogInformation("Démarrage de la transaction ({total} actions à traiter).", total);
			// The transaction handle returned here must be passed back to either CommitTransaction
			// or RollbackTransaction.
			var transUid = dbElevage.BeginTransaction();

			// Exécution des instructions SQL
			long nbActionsTraites = 0;
			bool success = true;
			try
			{
				// Exécution des commandes SQL impératives avant chargements de nouvelles données
				if (reloadBag.PreLoadCommands.Count > 0)
				{
					_logger.LogInformation("Exécution des actions de pré-chargement ({nb} actions à traiter).", reloadBag.PreLoadCommands.Count);
					// Each step receives the running count and returns the new count, or -1 on
					// failure. That count feeds the progress percentages logged against the bag's
					// total.
					var retOctService = await ExecuteSqlCommandsAsync(dbElevage, reloadBag.PreLoadCommands, nbActionsTraites, total);
					if (retOctService < 0) success = false;
					else nbActionsTraites = retOctService;
				}

				// Execution du BULK LOAD dans le données de la table principale
				if (success && reloadBag.MainDataTable.Rows.Count > 0)
				{
					_logger.LogInformation("Chargement BULK des données de la table principale ({nb} actions à traiter).", reloadBag.MainDataTable.Rows.Count);
					// The main bulk copy runs only after the pre-load deletes. Otherwise the fresh
					// rows would be removed again or would collide with the stale rows still
					// sharing their keys.
					var ret1 = ExecuteBulkInsert(dbElevage, reloadBag, TableToLoad.Main, nbActionsTraites, total);
					if (ret1 < 0) success = false;
					else nbActionsTraites = ret1;
				}

				// Execution du BULK LOAD dans le données de la table des adresses associées
				if (success && reloadBag.AdresseDataTable.Rows.Count > 0)
				{
					_logger.LogInformation("Chargement BULK des données de la table des adresses associées ({nb} actions à traiter).", reloadBag.AdresseDataTable.Rows.Count);
					// Address rows are copied after the main rows and after the keyed address
					// deletes, so old addresses for the reloaded parents are gone before the new
					// ones arrive.
					var ret2 = ExecuteBulkInsert(dbElevage, reloadBag, TableToLoad.Adresse, nbActionsTraites, total);
					if (ret2 < 0)
						success = false;
					else
						nbActionsTraites = ret2;
				}

				// Exécution des commandes SQL imperatives après chargements de nouvelles données
				if (success && reloadBag.PostLoadCommands.Count > 0)
				{
					_logger.LogInformation("Exécution des actions de post-chargement ({nb} actions à traiter).", reloadBag.PostLoadCommands.Count);
					// Post-load commands run after both bulk copies because the stored procedures
					// and the tracking update work on the freshly loaded rows.
					var retOctService2 = await ExecuteSqlCommandsAsync(dbElevage, reloadBag.PostLoadCommands, nbActionsTraites, total);
					if (retOctService2 < 0) success = false;
					else nbActionsTraites = retOctService2;
				}

				// Sortie en cas de succès
				if (success)
				{
					// Commit happens only when every step succeeded. A false result from any step
					// skips this block and falls through to the rollback.
					dbElevage.CommitTransaction(transUid);
					_logger.LogInformation("Transaction validée avec succès.");

					return true;
				}
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Une exception inattendue s'est produite.");
			}

			// Reached both when a step returned -1 and when an exception was caught, so in both
			// cases nothing from this table remains in Elevage.
			dbElevage.RollbackTransaction(transUid);
			_logger.LogWarning("La transaction a été annulée suite à une erreur.");

			return false;
		}
	}

	/// <summary>
	/// Runs the table-specific fetch chosen by the tracking id. On success it appends the clean-up
	/// commands and then the tracking update. The order matters: AddPreCleanCommands reads the
	/// primary keys already in the main DataTable, and since the Reload_* methods have already
	/// queued their own post-load procedures, the tracking update lands last in the post-load list.
	/// </summary>
	private async Task<bool> TableReloadFromOctagriAsync(ReloadDataBag bag, CancellationToken cancellationToken)
	{
		_logger.LogInformation("Début de la récupération des données dans la base OCTAGRI.");

		int resLoad;
		try
		{
			// The case labels must match the tracking ids listed in InternalMainReloadAsync. An id
			// added there without a case here ends in the default branch and fails.
			switch (bag.TableName.Id)
			{
				case "ACTOR":
					resLoad = await Reload_ActorAsync(bag, cancellationToken);
					break;
				case "ENTERPRISE":
					resLoad = await Reload_EnterpriseAsync(bag, cancellationToken);
					break;
				case "LOCATION":
					resLoad = await Reload_LocationAsync(bag, cancellationToken);
					break;
				case "LIEUGEOGRAPHIQUE":
					resLoad = await Reload_LieuGeographiqueAsync(bag, cancellationToken);
					break;
				case "LIENCODEANALYTIQUE":
					resLoad = await ReloadLienCodeAnalytiqueAsync(bag, cancellationToken);
					break;
				case "PRODUCT":
					resLoad = await Reload_ProductAsync(bag, cancellationToken);
					break;
				case "TARIF_PRODUIT":
					resLoad = await Reload_Tarif_ProduitAsync(bag, cancellationToken);
					break;
				case "OPPORTUNITY":
					// OPPORTUNITY is filtered on a single constant, while LIENCODEANALYTIQUE,
					// PRODUCT and TARIF_PRODUIT use all three constants inside their own methods.
					resLoad = await Reload_OpportunityAsync(bag, OctagriLoader.IdCARAGrandEst, cancellationToken);
					break;
				case "BAF":
					// The two BAF prefixes are fixed here, not taken from configuration.
					resLoad = await Reload_BafAsync(bag, "CARA", "CIA67", cancellationToken);
					break;

				default:
					_logger.LogError("Aucune fonction de récupération des données au niveau d'OCTAGRI n'est paramétrée pour cette table.");
					return false;
			}
		}
		catch (Exception e)
		{
			// Only the message is logged, without the exception object, so no stack trace is
			// recorded for fetch failures.
			_logger.LogError("La récupération des données d'OCTAGRI à provoqué une exception : {message}", e.Message);
			return false;
		}

		// Contrôle du chargement des données
		if (resLoad < 0)
		{
			_logger.LogError("La récupération des données d'OCTAGRI a échoué pour cette table.");
			return false;
		}

		// Ajout dans la liste des commandes de pré-chargement de la commande pour la RAZ de la table
		bag.AddPreCleanCommands();

		// Ajouter la commande SQL de mise à jour de la date du dernier rechargement de la table
		bag.AddMajSuiviCommand(resLoad);

		_logger.LogInformation("La récupération des données d'OCTAGRI s'est terminée avec succès.");
		return true;
	}
	
	// Récupère les données depuis OCTAGRI pour les charger dans la DataTable temporaire
	private async Task<int> FillSourceTableFromOctagriAsync(ReloadDataBag bag, TableToLoad tableToLoad, string sqlOctagri)
	{
		// Runs one SELECT against OctagriProd and appends its rows to the bag's main or address
		// DataTable. Returns the number of source rows, 0 when the reader could not be created, or
		// -1 on bad arguments, a missing worker or an unknown table kind. Several calls may target
		// the same DataTable; each call appends and never clears.
		if (bag == null)
		{
			_logger.LogError("FillSourceTableFromOctagriAsync() : L'objet de stockage temporaire des données rechargées d'Octagri n'est pas défini.");
			return -1;
		}

		if (string.IsNullOrEmpty(sqlOctagri))
		{
			_logger.LogError("FillSourceTableFromOctagriAsync() : La commande SQL n'est pas définie.");
			return -1;
		}

		var formatedSql = sqlOctagri.Flatten();

		// Créer un worker pour accéder à l'instance d'OCTAGRI PROD
		var dbStore = _serviceProvider.GetRequiredService<IDbStore>();
		// The worker for the source database is a select-only worker and is disposed by the using
		// block below, including on every early return.
		var dbOctagri = dbStore.NewSelectOnlyWorker<PostgreSqlDapperWorker>(LordarenDatabases.OctagriProd);

		using (dbOctagri)
		{
			if (dbOctagri == null)
			{
				_logger.LogError("FillSourceTableFromOctagriAsync() : Le worker de base de données pour l'accès à OCTAGRI n'est pas initialisé.");
				return -1;
			}

			_logger.LogInformation("Début de la récupération des enregistrements depuis OCTAGRI.");
			_logger.LogDebug("Commande SQL de récupération des donnés dans OCTAGRI : {sqlOctagri}", formatedSql);

			// Demander à OCTAGRI de remonter les données
			var cancellationToken = bag.CancellationToken;
			// The cancellation token comes from the bag rather than from a parameter, so every
			// query of one table obeys the token given when the bag was built.
			using var reader = await dbOctagri.ExecuteReaderAsync(formatedSql, null, null, cancellationToken);
			if (reader == null)
			{
				_logger.LogWarning("Le reader d'OCTAGRI ne s'est pas correctement initialisé.");
				return 0;
			}

			// Obtenir la structure des enregistrements renvoyés par OCTAGRI
			DebugGetOctagriTableFieldInfo(reader);

			// Initializer un DataTable avec le contenu du reader
			using var octDataTable = new DataTable();
			// Loads every result row into memory before copying. Peak memory therefore holds two
			// copies of the data: this table and the destination table.
			octDataTable.Load(reader);
			int totalOctDataTable = octDataTable.Rows.Count;
			if (totalOctDataTable == 0)
				_logger.LogWarning("Aucun enregistrement venant d'OCTAGRI à charger");
			else
				_logger.LogInformation("{totalRecords} enregistrements venants d'OCTAGRI à charger", totalOctDataTable);

			// Initialiser la table destination
			object obj;
			switch (tableToLoad)
			{
				case TableToLoad.Main:
					obj = bag.MainDataTable;
					break;

				case TableToLoad.Adresse:
					obj = bag.AdresseDataTable;
					break;

				default:
					_logger.LogError("Le type de table temporaire {tableToLoad} n'est pas reconnu.", tableToLoad);
					return -1;
			}

			// A defensive type check on the selected destination. On failure it returns -1 so the
			// fetch counts as failed.
			if (obj is not DataTable destDataTable || destDataTable == null)
			{
				_logger.LogError("FillSourceTableFromOctagriAsync() : La table source n'est pas initialisée.");
				return -1;
			}

			// Pour chaque enregistrement du reader, initialiser un enregistrement dans le dataTable
			int nbProcessedRecords = 0;
			// Columns are matched by name: every column of the query result must exist in the
			// destination DataTable, otherwise the DataRow indexer throws and the whole table
			// fetch ends in TableReloadFromOctagriAsync's catch. Destination columns missing from
			// the query keep their default values.
			foreach (DataRow octRecord in octDataTable.Rows)
			{
				// La nouvelle ligne de la table destination sera définitive, on peut donc la pousser dans la table
				var newRecord = destDataTable.NewRow();
				// The row is attached to the table before being filled, so a failure part-way
				// through leaves a half-filled row in the destination DataTable.
				destDataTable.Rows.Add(newRecord);

				// Remplir la nouvelle ligne à partir des infos de l'enregistrement du reader
				foreach (DataColumn col in octDataTable.Columns)
				{
					var colName = col.ColumnName;
					var val = octRecord[colName];

					// Both branches go through EvaluerCasParticuliers, so nulls in the BAF amount
					// columns are turned into 0 just as non-null values get their own adjustments.
					if (val == DBNull.Value)
						newRecord[colName] = EvaluerCasParticuliers(DBNull.Value, colName);
					else
						newRecord[colName] = EvaluerCasParticuliers(val, colName);
				}

				// Accepter les modifications sur la ligne
				newRecord.AcceptChanges();

				// Afficher la progression
				nbProcessedRecords++;
				// Progress is logged every 1000 rows. Example: with 2500 rows, lines appear at
				// 1000 and 2000, showing ratios of 0.4 and 0.8 formatted with the P1 pattern.
				if (nbProcessedRecords % 1000 == 0)
				{
					var tempTaux = ((float)nbProcessedRecords / totalOctDataTable).ToCustomString("P1");
					_logger.LogInformation("{nbProcessedRecords} / {totalRecords} enregistrements chargés ({taux})", nbProcessedRecords, totalOctDataTable, tempTaux);
				}
			}

			// Accepter les modifications sur le dataTable
			destDataTable.AcceptChanges();
			_logger.LogInformation("Fin de préparation : {totalRecords} enregistrements chargés", totalOctDataTable);

			// The returned count is the number of source rows, which equals the number of rows
			// appended by this call.
			return totalOctDataTable;
		}
	}

	/// <summary>
	/// Executes the given SQL statements one at a time on the worker's current transaction. It
	/// starts from nbProcessedActions and returns the updated count, or -1 at the first
	/// SqlException. Statements after the failing one are not run, and the caller rolls back the
	/// transaction. Exceptions other than SqlException are not caught here and reach the caller's
	/// catch.
	/// </summary>
	private async Task<long> ExecuteSqlCommandsAsync(SqlServerDapperWorker dbElevage, IEnumerable<string> sqlCommands, long nbProcessedActions, long nbTotalActions)
	{
		foreach (string sql in sqlCommands)
		{
			// Dapper's commandTimeout is in seconds, so each statement, such as a long stored
			// procedure, gets up to 300 seconds.
			var command = new CommandDefinition(sql, transaction: dbElevage.Transaction, commandTimeout: 300);

			try
			{
				await dbElevage.ExecuteAsync(command);
			}
			catch (SqlException e)
			{
				_logger.LogError("L'instruction SQL {sql} a échoué (SqlException : {Message}).", sql, e.Message);
				return -1;
			}

			// Générer du log
			nbProcessedActions++;
			// With a log rate of 1000, a progress line appears only when the running count is a
			// multiple of 1000. The call after the loop then always logs the final count.
			LogAvanceeTraitement(nbProcessedActions, nbTotalActions, 1000);
		}

		// Générer du log
		LogAvanceeTraitement(nbProcessedActions, nbTotalActions);

		return nbProcessedActions;
	}

	/// <summary>
	/// Bulk-copies either the main DataTable into octagri.&lt;table id&gt; or the address DataTable
	/// into octagri.ADRESSE. Returns the running action count plus the source row count, or -1 when
	/// BulkCopy reports a negative result.
	/// </summary>
	private long ExecuteBulkInsert(SqlServerDapperWorker dbElevage, ReloadDataBag bag, TableToLoad tableToLoad, long nbProcessedActions, long nbTotalActions)
	{
		string destTableName = "octagri." + bag.TableName.Id;
		var sourceTable = bag.MainDataTable;

		if (tableToLoad == TableToLoad.Adresse)
		{
			destTableName = "octagri.ADRESSE";
			sourceTable = bag.AdresseDataTable;
		}

		// Rows are sent in batches of 2500, and the same value is used as the notification
		// interval.
		int batchSize = 2500;
		// CheckConstraints makes SQL Server enforce check and foreign key constraints during the
		// copy, so a violating row makes the copy fail instead of loading silently.
		var options = SqlBulkCopyOptions.CheckConstraints;

		// Utilisation de la méthode Bulk Insert par DataTable
		var bulkCopyParams = new SqlServerDataTableBulkCopyParams
		{
			SourceTable = sourceTable,

			// Table cible dans ELEVAGE
			DestinationTableName = destTableName,
			BatchSize = batchSize,
			NotifyAfter = batchSize,
			TimeOut = 0,
			Options = options,
		};
		// The worker receives the parameters, which include the destination table name and the
		// DataTable to copy.
		var insertedRecords = dbElevage.BulkCopy(bulkCopyParams);
		if (insertedRecords < 0)
		{
			_logger.LogError("L'opération BULK COPY pour la table '{destTable}' a échoué.", destTableName);
			return -1;
		}

		// The running count grows by the number of source rows, not by insertedRecords. Example:
		// 1200 rows on top of 250 earlier actions gives 1450.
		nbProcessedActions += sourceTable.Rows.Count;
		// Générer du log
		LogAvanceeTraitement(nbProcessedActions, nbTotalActions);

		return nbProcessedActions;
	}

	/// <summary>
	/// Logs the ratio of processed to total actions when the processed count is a multiple of
	/// logRate. The default rate of 1 logs every call. Example: 1500 of 3000 with rate 1 logs a
	/// ratio of 0.5 formatted with P1, while rate 1000 skips it. The total is the bag's NbActions,
	/// which counts rows as well as commands.
	/// </summary>
	private void LogAvanceeTraitement(long nbProcessedActions, long nbTotalActions, long logRate = 1)
	{
		if (nbProcessedActions % logRate != 0)
			return;

		var tempTaux = ((float)nbProcessedActions / nbTotalActions).ToCustomString("P1");
		_logger.LogInformation("{nbProcessedCommands} / {total} actions exécutées ({taux})", nbProcessedActions, nbTotalActions, tempTaux);
	}

	/// <summary>
	/// Writes a description of the result set's columns at Debug level, built from the reader's
	/// schema table. When Debug logging is disabled it returns before asking the reader for its
	/// schema.
	/// </summary>
	private void DebugGetOctagriTableFieldInfo(IDataReader octReader)
	{
		// Vérifier si debug activé, si non, inutile de l'exécuter
		if (!_logger.IsEnabled(LogLevel.Debug))
			return;

		// Récupérer les infos sur la structure
		DataTable schemaTable = octReader.GetSchemaTable();

		// Debug des infos récupérées
		var sb = new System.Text.StringBuilder();
		sb.AppendLine("=========== Structure des données en provenance d'Octagri =========");
		foreach (DataRow row in schemaTable.Rows)
		{
			// The ordinal is padded to three characters so that column names line up in the log
			// output.
			sb.Append($"[{row["ColumnOrdinal"].ToString()!.PadLeft(3)}] ");
			sb.Append($"{row["ColumnName"]} : {row["DataTypeName"]}");

			if (row["DataType"].ToString() == "System.String")
				sb.Append($"({row["ColumnSize"]})");

			// TryParse leaves 0 when the schema value is empty or not numeric, so non-numeric
			// columns get no precision suffix. The suffix is added when either the precision or
			// the scale is positive.
			byte.TryParse(row["NumericPrecision"].ToString(), out byte numericPrecision);
			byte.TryParse(row["NumericScale"].ToString(), out byte numericScale);
			if (numericPrecision > 0 | numericScale > 0)
				sb.Append($"({numericPrecision}.{numericScale})");

			// Nothing about nullability is written when AllowDBNull is empty. An unparsable value
			// counts as false and is written as NOT NULL.
			if (!string.IsNullOrEmpty(row["AllowDBNull"].ToString()))
			{
				bool.TryParse(row["AllowDBNull"].ToString(), out bool allowDbNull);
				if (!allowDbNull)
					sb.Append(" NOT");
				sb.Append(" NULL");
			}

			sb.AppendLine();
		}
		sb.AppendLine("===================================================================");
		_logger.LogDebug(sb.ToString());
	}

	#endregion

	#region Rechargement ENTERPRISE

	/// <summary>
	/// Fetches ENTERPRISE rows changed after the reference date, then four address sets for the
	/// same rows: head office, correspondence, billing and delivery. All four go into the shared
	/// address DataTable. Returns the enterprise row count, or -1 if the main fetch or any of the
	/// four address fetches failed.
	/// </summary>
	private async Task<int> Reload_EnterpriseAsync(ReloadDataBag bag, CancellationToken cancellationToken)
	{
		// Récupérer la date minimale de modif en tenant compte de la prise en charge du mode de rechargement
		string dtRechargement = bag.GetLastModifForOctagriSqlCommand();
		// A fixed sentinel date formatted for the post-load procedure parameter. It uses the
		// PostgreSQL date format, even though the procedure runs on Elevage.
		string dt1800 = bag.GetDateForOctagriSqlCommand(new DateTime(1800, 1, 1));

		// Exécuter l'instruction SQL sur les données d'OCTAGRI
		string sqlOctagri = @"SELECT e.entid AS EntId,
                                  e.entcodeid_ AS EntCodeId, 
                                  e.entsiren AS EntSiren, 
                                  e.entnumagrin_ AS EntNumagrin, 
                                  e.entnumdet_ AS EntNumDet, 
                                  e.entclerdo_ AS EntCleRDO, 
                                  e.entcodeint_ AS EntCodeInt, 
                                  e.entphone AS EntPhone, 
                                  e.entfax AS EntFax, 
                                  e.entmobprinc_ AS EntMobPrinc, 
                                  e.entadrmailprinc_ AS EntAdrMailPrinc, 
                                  e.entcorpname AS EntCorpName, 
                                  e.entshortcorpname_ AS EntShortCorpName, 
                                  e.entformejur_ AS EntFormeJur, 
                                  fj.refte1 AS EntFormeJurLibelle,
                                  e.entdatecreaent_ AS EntDateCreaEnt, 
                                  e.entdatecessjur_ AS EntDateCessJur, 
                                  e.entdatecesseco_ AS EntDateCessEco, 
                                  e.entstatfiche_ AS EntStatFiche, 
                                  st.refte1 AS EntStatFicheLibelle,
                                  0 AS Actif,
                                  e.entcrdt AS EntCrDt, 
                                  e.entcreid AS EntCreId, 
                                  e.entupd AS EntUpD,
                                  e.entmodid AS EntModId,
                                  e.entcodeape_ AS EntCodeApe, 
                                  ap.refte1 AS EntCodeApeLibelle 
                           FROM public.enterprise e 
                           LEFT JOIN public.refvalues fj ON (e.EntFormeJur_= fj.refid) 
                           LEFT JOIN public.refvalues st ON (e.entstatfiche_= st.refid) 
                           LEFT JOIN public.refvalues ap ON (e.entcodeape_= ap.refid) 
                           WHERE e.entupd>'{0}';";
		// Every address query reuses the same date, so the address rows cover exactly the
		// enterprises fetched here. Example: 10 changed enterprises give 10 main rows and 4 × 10 =
		// 40 address rows.
		sqlOctagri = sqlOctagri.ToFormat(dtRechargement);

		int nbEnr = await FillSourceTableFromOctagriAsync(bag, TableToLoad.Main, sqlOctagri);
		if (nbEnr < 0)
			return -1;

		//
		// Récupération des données relative aux adresses
		//

		// Jur
		bool resAdresse = await Reload_Enterprise_AdresseAsync(bag, OctagriAdresseType.SiegeSocial, dtRechargement);
		// A failed address fetch fails the whole table, even though the main rows are already in
		// the DataTable; the bag is dropped without any commands being run.
		if (!resAdresse)
			return -1;

		// Cor
		resAdresse = await Reload_Enterprise_AdresseAsync(bag, OctagriAdresseType.Correspondance, dtRechargement);
		if (!resAdresse)
			return -1;

		// Fac
		resAdresse = await Reload_Enterprise_AdresseAsync(bag, OctagriAdresseType.Facturation, dtRechargement);
		if (!resAdresse)
			return -1;

		// Liv
		resAdresse = await Reload_Enterprise_AdresseAsync(bag, OctagriAdresseType.Livraison, dtRechargement);
		if (!resAdresse)
			return -1;

		// The three procedures run in this order after the bulk copies, and only when enterprises
		// were fetched. The ADRESSE procedure receives the table type as a quoted integer.
		if (nbEnr > 0)
		{
			bag.PostLoadCommands.Add("EXEC octagri.sp_PostReload_ENTERPRISE @Date1800='" + dt1800 + "', @TermeActif='Actif';");
			bag.PostLoadCommands.Add($"EXEC octagri.sp_PostReload_ADRESSE @TypeTable='{(int)bag.TableType}';");
			bag.PostLoadCommands.Add("EXEC dbo.sp_Reload_TIERS;");
		}

		return nbEnr;
	}
	/// <summary>
	/// Builds the address SELECT for one address type by substituting the column infix, the table
	/// type and the address type as integer literals, plus the date. It then appends the rows to
	/// the address DataTable. Returns false for None or any unknown type, or when the fetch reports
	/// -1. An empty result still returns true.
	/// </summary>
	private async Task<bool> Reload_Enterprise_AdresseAsync(ReloadDataBag bag, OctagriAdresseType typeAdresse, string dtRechargement)
	{
		if (typeAdresse == OctagriAdresseType.None) return false;
		if (bag is null) return false;

		// Initialiser la commande SQL de récupération des données d'adresse d'Octagri
		string sqlOctagri = @"SELECT e.EntId AS OctParentId,
                                  {1} AS TypeTable,
                                  {2} AS TypeAdresse,
                                  e.Ent{0}Destinataire1_ AS OctDestinataire1,
                                  e.Ent{0}Destinataire2_ AS OctDestinataire2,
                                  e.Ent{0}CpltAdr_ AS OctCpltAdr,
                                  e.Ent{0}NumVoie_ AS OctNumVoie,
                                  e.Ent{0}Rep_ AS OctRep,
                                  rp.refte2 AS OctRepLibelle,
                                  e.Ent{0}TypeVoie_ AS OctTypeVoie,
                                  tv.refte1 AS OctTypeVoieLibelle,
                                  e.Ent{0}IntituleVoie_ AS OctIntituleVoie,
                                  e.Ent{0}DistSpec_ AS OctDistSpec,
                                  e.Ent{0}CodeDepartement_ AS OctCodeDepartement,
                                  e.Ent{0}CP_ AS OctCP,
                                  e.Ent{0}CommuneEtrangere_ AS OctCommuneEtrangere,
                                  e.Ent{0}Commune_ AS OctCommune,
                                  com.refte2 AS OctCommuneLibelle,
                                  e.Ent{0}Insee_ AS OctInsee,
                                  e.Ent{0}Pays_ AS OctPays,
                                  pa.refte1 AS OctPaysLibelle,
                                  e.Ent{0}Cedex_ AS OctCedex,
                                  e.Ent{0}CodeCedex_ AS OctCodeCedex,
                                  cdx.refte3 AS OctCodeCedexLibelle,
                                  e.Ent{0}AncienCodeInsee_ AS OctAncienCodeInsee
                           FROM public.enterprise e
                           LEFT JOIN public.refvalues rp ON (e.Ent{0}Rep_= rp.refid)
                           LEFT JOIN public.refvalues tv ON (e.Ent{0}TypeVoie_= tv.refid)
                           LEFT JOIN public.refvalues com ON (e.Ent{0}Commune_= com.refid)
                           LEFT JOIN public.refvalues pa ON (e.Ent{0}Pays_= pa.refid)
                           LEFT JOIN public.refvalues cdx ON (e.Ent{0}CodeCedex_= cdx.refid)
                           WHERE e.entupd>'{3}';";
		// The infix builds the column names, for example "AdrJur" gives e.EntAdrJurDestinataire1_.
		// PostgreSQL folds unquoted identifiers to lower case, so the mixed case here still
		// matches.
		switch (typeAdresse)
		{
			case OctagriAdresseType.SiegeSocial:
				// TypeTable and TypeAdresse become constant columns in the result. This is how
				// each address row records its parent table kind and its address kind for the
				// later keyed deletes and the ADRESSE procedure.
				sqlOctagri = sqlOctagri.ToFormat("AdrJur", (int)bag.TableType, (int)typeAdresse, dtRechargement);
				break;
			case OctagriAdresseType.Correspondance:
				sqlOctagri = sqlOctagri.ToFormat("AdrCor", (int)bag.TableType, (int)typeAdresse, dtRechargement);
				break;
			case OctagriAdresseType.Facturation:
				sqlOctagri = sqlOctagri.ToFormat("AdrFac", (int)bag.TableType, (int)typeAdresse, dtRechargement);
				break;
			case OctagriAdresseType.Livraison:
				sqlOctagri = sqlOctagri.ToFormat("AdrLiv", (int)bag.TableType, (int)typeAdresse, dtRechargement);
				break;
			default:
				return false;
		}

		using (LogContext.PushProperty("Entete2", $"[Adr. {typeAdresse}] "))
		{
			// The Entete2 scope adds the address type to the log lines written by the fetch,
			// alongside the table header from Entete1.
			int nbEnrAdresse = await FillSourceTableFromOctagriAsync(bag, TableToLoad.Adresse, sqlOctagri.Flatten());

			return nbEnrAdresse >= 0;
		}
	}

	#endregion

	#region Rechargement LIENCODEANALYTIQUE

	/// <summary>
	/// Fetches LIENCODEANALYTIQUE links changed after the reference date for the three fixed
	/// identifiers, keeping only rows with a product and an analytic code. The analytic code label
	/// is joined from refvalues. No post-load procedure is queued.
	/// </summary>
	private async Task<int> ReloadLienCodeAnalytiqueAsync(ReloadDataBag bag, CancellationToken cancellationToken)
	{
		string dtRechargement = bag.GetLastModifForOctagriSqlCommand();
		string sqlOctagri = @"SELECT l.la_id AS LaId,
                                  l.la_produitid AS LaProduitId, 
                                  l.la_chambreid AS LaChambreId, 
                                  l.la_codeanalytiqueid AS LaCodeAnalytiqueId, 
                                  cptana.refte1 AS CodeAnalytique,
                                  l.la_creid AS LaCreId, 
                                  l.la_modid AS LaModId, 
                                  l.la_crdt AS LaCrDt, 
                                  l.la_upd AS LaUpD 
                           FROM public.liencodeanalytique_ l 
                           LEFT JOIN public.refvalues cptana ON (l.la_codeanalytiqueid = cptana.refid) 
                           WHERE ((l.la_upd>'{0}') 
                              AND (l.la_chambreid='{1}' OR l.la_chambreid='{2}' OR l.la_chambreid='{3}')
                              AND (l.la_produitid IS NOT NULL)
                              AND (l.la_codeanalytiqueid IS NOT NULL));";
		// The three identifiers fill {1} to {3} of the OR filter on la_chambreid, in the order
		// CARA, CDA57, CA52.
		sqlOctagri = sqlOctagri.ToFormat(dtRechargement, IdCARAGrandEst, IdCDA57GrandEst, IdCA52GrandEst);

		int nbEnr = await FillSourceTableFromOctagriAsync(bag, TableToLoad.Main, sqlOctagri);
		if (nbEnr < 0)
			return -1;

		return nbEnr;
	}

	#endregion

	#region Rechargement LIEUGEOGRAPHIQUE

	/// <summary>
	/// Fetches LIEUGEOGRAPHIQUE rows changed after the reference date, with their cessation reason,
	/// activity type and status labels. Then it fetches their single head-office address. Returns
	/// the main row count, or -1 if either fetch failed.
	/// </summary>
	private async Task<int> Reload_LieuGeographiqueAsync(ReloadDataBag bag, CancellationToken cancellationToken)
	{
		// Récupérer la date minimale de modif en tenant compte de la prise en charge du mode de rechargement
		string dtRechargement = bag.GetLastModifForOctagriSqlCommand();

		// Exécuter l'instruction SQL sur les données d'OCTAGRI
		string sqlOctagri = @"SELECT l.lg_id AS LgId, 
                                  l.lg_entid AS LgEntId, 
                                  l.lg_etaid AS LgEtaId, 
                                  l.lg_numid AS LgNumId, 
                                  l.lg_codeidentification AS LgCodeIdentification, 
                                  l.lg_clerdo AS LgCleRDO, 
                                  l.lg_codeinterne AS LgCodeInterne, 
                                  l.lg_datecreatlg AS LgDateCreat, 
                                  l.lg_datecess AS LgDateCess, 
                                  l.lg_motcess AS LgMotCess, 
                                  mc.refte1 AS MotCessLibelle, 
                                  l.lg_note AS LgNote, 
                                  l.lg_notesval_ AS LgNotesVal, 
                                  l.lg_typact AS LgTypAct, 
                                  ta.refte1 AS TypActLibelle,
                                  l.lg_statfiche_ AS LgStatut, 
                                  st.refte1 AS StatutLibelle, 
                                  0 AS Actif,
                                  l.lg_crdt AS LgCrDt, 
                                  l.lg_creid AS LgCreId, 
                                  l.lg_upd AS LgUpD, 
                                  l.lg_modid AS LgModId
                           FROM public.lieugeographique_ l 
                           LEFT JOIN public.refvalues mc ON (l.lg_motcess = mc.refid) 
                           LEFT JOIN public.refvalues ta ON (l.lg_typact = ta.refid) 
                           LEFT JOIN public.refvalues st ON (l.lg_statfiche_ = st.refid) 
                           WHERE l.lg_upd>'{0}';";
		sqlOctagri = sqlOctagri.ToFormat(dtRechargement);

		int nbEnr = await FillSourceTableFromOctagriAsync(bag, TableToLoad.Main, sqlOctagri);
		if (nbEnr < 0)
			return -1;

		//
		// Récupération des données relative aux adresses
		//

		// Jur
		bool resAdresse = await Reload_LieuGeographique_AdresseAsync(bag, OctagriAdresseType.SiegeSocial, dtRechargement);
		if (!resAdresse)
			return -1;

		// The post-reload procedure runs before the ADRESSE procedure, and neither is queued when
		// no rows were fetched.
		if (nbEnr > 0)
		{
			bag.PostLoadCommands.Add("EXEC octagri.sp_PostReload_LIEUGEOGRAPHIQUE @TermeActif='Actif';");
			bag.PostLoadCommands.Add($"EXEC octagri.sp_PostReload_ADRESSE @TypeTable='{(int)bag.TableType}';");
		}

		return nbEnr;
	}
	/// <summary>
	/// Only SiegeSocial yields a query for this table; every other address type returns false
	/// without querying. Reload_LieuGeographiqueAsync only asks for SiegeSocial, so one address row
	/// is produced per fetched row.
	/// </summary>
	private async Task<bool> Reload_LieuGeographique_AdresseAsync(ReloadDataBag bag, OctagriAdresseType typeAdresse, string dtRechargement)
	{
		if (typeAdresse == OctagriAdresseType.None) return false;
		if (bag is null) return false;

		// Initialiser la commande SQL de récupération des données d'adresse d'Octagri
		string sqlOctagri = @"SELECT l.lg_id AS OctParentId,
                                  {1} AS TypeTable,
                                  {2} AS TypeAdresse,
                                  l.lg_{0}destinataire1_ AS OctDestinataire1,
                                  l.lg_{0}destinataire2_ AS OctDestinataire2,
                                  l.lg_{0}cpltadr_ AS OctCpltAdr,
                                  l.lg_{0}numvoie_ AS OctNumVoie,
                                  l.lg_{0}rep_ AS OctRep,
                                  rp.refte2 AS OctRepLibelle,
                                  l.lg_{0}typevoie_ AS OctTypeVoie,
                                  tv.refte1 AS OctTypeVoieLibelle,
                                  l.lg_{0}intitulevoie_ AS OctIntituleVoie,
                                  l.lg_{0}distspec_ AS OctDistSpec,
                                  l.lg_{0}codedepartement_ AS OctCodeDepartement,
                                  l.lg_{0}cp_ AS OctCP,
                                  l.lg_{0}communeetrangere_ AS OctCommuneEtrangere,
                                  l.lg_{0}commune_ AS OctCommune,
                                  com.refte2 AS OctCommuneLibelle,
                                  l.lg_{0}insee_ AS OctInsee,
                                  l.lg_{0}pays_ AS OctPays,
                                  pa.refte1 AS OctPaysLibelle,
                                  l.lg_{0}cedex_ AS OctCedex,
                                  l.lg_{0}codecedex_ AS OctCodeCedex,
                                  cdx.refte3 AS OctCodeCedexLibelle,
                                  l.lg_{0}anciencodeinsee_ AS OctAncienCodeInsee
                           FROM public.lieugeographique_ l
                           LEFT JOIN public.refvalues rp ON (l.lg_{0}rep_= rp.refid)
                           LEFT JOIN public.refvalues tv ON (l.lg_{0}typevoie_= tv.refid)
                           LEFT JOIN public.refvalues com ON (l.lg_{0}commune_= com.refid)
                           LEFT JOIN public.refvalues pa ON (l.lg_{0}pays_= pa.refid)
                           LEFT JOIN public.refvalues cdx ON (l.lg_{0}codecedex_= cdx.refid)
                           WHERE l.lg_upd>'{3}';";
		// The lower-case infix builds names such as l.lg_adrjurdestinataire1_. Here the infix
		// comes after the lg_ prefix, unlike the enterprise columns.
		switch (typeAdresse)
		{
			case OctagriAdresseType.SiegeSocial:
				sqlOctagri = sqlOctagri.ToFormat("adrjur", (int)bag.TableType, (int)typeAdresse, dtRechargement);
				break;
			case OctagriAdresseType.Correspondance:
				return false;
			case OctagriAdresseType.Facturation:
				return false;
			case OctagriAdresseType.Livraison:
				return false;
			default:
				return false;
		}

		using (LogContext.PushProperty("Entete2", $"[Adr. {typeAdresse}] "))
		{
			int nbEnrAdresse = await FillSourceTableFromOctagriAsync(bag, TableToLoad.Adresse, sqlOctagri.Flatten());

			return nbEnrAdresse >= 0;
		}
	}
	
	#endregion

	#region Rechargement LOCATION

	/// <summary>
	/// Fetches LOCATION rows changed after the reference date with five joined labels. Then it
	/// fetches their head-office and correspondence addresses into the shared address DataTable,
	/// which gives two address rows per location. Returns the location count, or -1 if any of the
	/// three fetches failed.
	/// </summary>
	private async Task<int> Reload_LocationAsync(ReloadDataBag bag, CancellationToken cancellationToken)
	{
		// Récupérer la date minimale de modif en tenant compte de la prise en charge du mode de rechargement
		string dtRechargement = bag.GetLastModifForOctagriSqlCommand();

		string sqlOctagri = @"SELECT l.locid AS LocId, 
                                  l.locentid AS LocEntId, 
                                  l.locetabid_ AS LocEtabId, 
                                  l.locsiren AS LocSiret, 
                                  l.locnumagrite_ AS LocNumagrit, 
                                  l.loccodeinterne_ AS LocCodeInterne, 
                                  l.locclerdo_ AS LocCleRDO, 
                                  l.loctypeetablissement_ AS LocTypeEtablissement, 
                                  te.refte1 AS TypeEtablissementLibelle, 
                                  l.loccateg_ AS LocCateg, 
                                  ca.refte1 AS CategLibelle, 
                                  l.locapet_ AS LocApet, 
                                  ap.refte1 AS ApetLibelle, 
                                  l.locdatecreationetab_ AS LocDateCreationEtab, 
                                  l.locdatecessation_ AS LocDateCessation, 
                                  l.locmotifcessation_ AS LocMotifCessation, 
                                  mc.refte1 AS MotifCessationLibelle, 
                                  l.locstatfiche_ AS LocStatut, 
                                  st.refte1 AS StatutLibelle,
                                  0 AS Actif,
                                  l.locnotes_ AS LocNotes, 
                                  l.locnotesval_ AS LocNotesVal,
                                  l.locname AS LocName, 
                                  l.locphone AS LocPhone, 
                                  l.locmobile_ AS LocMobile, 
                                  l.locfax AS LocFax, 
                                  l.locemail_ AS LocEmail, 
                                  l.loccrdt AS LocCrDt, 
                                  l.loccreid AS LocCreId, 
                                  l.locupd AS LocUpd, 
                                  l.locmodid AS LocModId
                           FROM public.location l 
                           LEFT JOIN public.refvalues te ON (l.loctypeetablissement_ = te.refid) 
                           LEFT JOIN public.refvalues ca ON (l.loccateg_ = ca.refid) 
                           LEFT JOIN public.refvalues ap ON (l.locapet_ = ap.refid) 
                           LEFT JOIN public.refvalues mc ON (l.locmotifcessation_ = mc.refid) 
                           LEFT JOIN public.refvalues st ON (l.locstatfiche_ = st.refid) 
                           WHERE l.locupd>'{0}';";
		sqlOctagri = sqlOctagri.ToFormat(dtRechargement);

		int nbEnr = await FillSourceTableFromOctagriAsync(bag, TableToLoad.Main, sqlOctagri);
		if (nbEnr < 0)
			return -1;

		//
		// Récupération des données relative aux adresses
		//

		// Jur
		bool resAdresse = await Reload_Location_AdresseAsync(bag, OctagriAdresseType.SiegeSocial, dtRechargement);
		// Each address fetch is checked right away, so a failed head-office fetch stops before the
		// correspondence query is sent.
		if (!resAdresse)
			return -1;
		// Cor
		resAdresse = await Reload_Location_AdresseAsync(bag, OctagriAdresseType.Correspondance, dtRechargement);
		if (!resAdresse)
			return -1;

		if (nbEnr > 0)
		{
			bag.PostLoadCommands.Add("EXEC octagri.sp_PostReload_LOCATION @TermeActif='Actif';");
			bag.PostLoadCommands.Add($"EXEC octagri.sp_PostReload_ADRESSE @TypeTable='{(int)bag.TableType}';");
		}

		return nbEnr;
	}
	/// <summary>
	/// Same pattern as the other address builders, for location columns named
	/// loc&lt;infix&gt;&lt;field&gt;_. Only the SiegeSocial and Correspondence types are mapped;
	/// Facturation, Livraison and unknown types return false.
	/// </summary>
	private async Task<bool> Reload_Location_AdresseAsync(ReloadDataBag bag, OctagriAdresseType typeAdresse, string dtRechargement)
	{
		if (typeAdresse == OctagriAdresseType.None) return false;
		if (bag is null) return false;

		// Initialiser la commande SQL de récupération des données d'adresse d'Octagri
		string sqlOctagri = @"SELECT l.locid AS OctParentId,
                                  {1} AS TypeTable,
                                  {2} AS TypeAdresse,
                                  l.loc{0}destinataire1_ AS OctDestinataire1,
                                  l.loc{0}destinataire2_ AS OctDestinataire2,
                                  l.loc{0}cpltadr_ AS OctCpltAdr,
                                  l.loc{0}numvoie_ AS OctNumVoie,
                                  l.loc{0}rep_ AS OctRep,
                                  rp.refte2 AS OctRepLibelle,
                                  l.loc{0}typevoie_ AS OctTypeVoie,
                                  tv.refte1 AS OctTypeVoieLibelle,
                                  l.loc{0}intitulevoie_ AS OctIntituleVoie,
                                  l.loc{0}distspec_ AS OctDistSpec,
                                  l.loc{0}codedepartement_ AS OctCodeDepartement,
                                  l.loc{0}cp_ AS OctCP,
                                  l.loc{0}communeetrangere_ AS OctCommuneEtrangere,
                                  l.loc{0}commune_ AS OctCommune,
                                  com.refte2 AS OctCommuneLibelle,
                                  l.loc{0}insee_ AS OctInsee,
                                  l.loc{0}pays_ AS OctPays,
                                  pa.refte1 AS OctPaysLibelle,
                                  l.loc{0}cedex_ AS OctCedex,
                                  l.loc{0}codecedex_ AS OctCodeCedex,
                                  cdx.refte3 AS OctCodeCedexLibelle,
                                  l.loc{0}anciencodeinsee_ AS OctAncienCodeInsee
                           FROM public.location l
                           LEFT JOIN public.refvalues rp ON (l.loc{0}rep_= rp.refid)
                           LEFT JOIN public.refvalues tv ON (l.loc{0}typevoie_= tv.refid)
                           LEFT JOIN public.refvalues com ON (l.loc{0}commune_= com.refid)
                           LEFT JOIN public.refvalues pa ON (l.loc{0}pays_= pa.refid)
                           LEFT JOIN public.refvalues cdx ON (l.loc{0}codecedex_= cdx.refid)
                           WHERE l.locupd>'{3}';";
		// Example: Correspondence uses the infix "adrcor", giving columns such as
		// l.locadrcordestinataire1_.
		switch (typeAdresse)
		{
			case OctagriAdresseType.SiegeSocial:
				sqlOctagri = sqlOctagri.ToFormat("adrjur", (int)bag.TableType, (int)typeAdresse, dtRechargement);
				break;
			case OctagriAdresseType.Correspondance:
				sqlOctagri = sqlOctagri.ToFormat("adrcor", (int)bag.TableType, (int)typeAdresse, dtRechargement);
				break;
			case OctagriAdresseType.Facturation:
				return false;
			case OctagriAdresseType.Livraison:
				return false;
			default:
				return false;
		}

		using (LogContext.PushProperty("Entete2", $"[Adr. {typeAdresse}] "))
		{
			int nbEnrAdresse = await FillSourceTableFromOctagriAsync(bag, TableToLoad.Adresse, sqlOctagri.Flatten());

			return nbEnrAdresse >= 0;
		}
	}

	#endregion

	#region Rechargement OPPORTUNITY

	/// <summary>
	/// Fetches OPPORTUNITY rows for one given identifier, changed after the reference date. Rows
	/// with a null status or a TTC amount of 999999.99 or more are excluded. A null VAT amount is
	/// returned as 0 through COALESCE. No post-load procedure is queued.
	/// </summary>
	private async Task<int> Reload_OpportunityAsync(ReloadDataBag bag, string idChambre, CancellationToken cancellationToken)
	{
		// Récupérer la date minimale de modif en tenant compte de la prise en charge du mode de rechargement
		string dtRechargement = bag.GetLastModifForOctagriSqlCommand();

		// Récupérer les données dans OCTAGRI
		string sqlOctagri = @"SELECT o.oppid AS OppId, 
                                  o.opptitle AS OppTitle, 
                                  o.oppactid AS OppActId, 
                                  o.oppdate AS OppDate,
                                  o.oppdatedevis_ AS OppDateDevis,
                                  o.oppcreid AS OppCreId, 
                                  o.oppmodid AS OppModId,
                                  o.oppcrdt AS OppCrDt,
                                  o.oppupd AS OppUpd,
                                  o.oppnumrefcmd_ AS OppNumRefCmd,
                                  o.opptechadrfactiersid_ AS OppTechAdrFactTiersId,
                                  o.oppentpay_ AS OppEntPay,
                                  o.oppperpay_ AS OppPerPay, 
                                  o.oppperpayeurid_ AS OppPerPayeurId,
                                  o.opptierspay_ AS OppTiersPay,
                                  o.oppetabpay_ AS OppEtabPay,
                                  o.oppentid AS OppEntId, 
                                  o.oppentfact_ AS OppEntFact,
                                  o.oppperid AS OppPerId, 
                                  o.oppetabbeneficiaireid_ AS OppEtabBeneficiaireId,
                                  o.opplieugeobeneficiaireid_ AS OppLieuGeoBeneficiaireId,
                                  o.oppede_ AS OppEde,
                                  o.opplgnumede_ AS OppLgNumEde,
                                  o.oppstatut_ AS OppStatut,
                                  sta.refte1 AS StatutLibelle,
                                  o.oppprelevement_ AS OppPrelevement,
                                  o.oppencours_ AS OppEnCours,
                                  o.oppvalideurid_ AS OppValideurId,
                                  o.oppclerdo_ AS OppCleRdo,
                                  o.oppmontanthorstaxe_ AS OppMontantHT,
                                  COALESCE(o.oppmontanttva_, 0) AS OppMontantTVA,
                                  o.oppmontantttc_ AS OppMontantTTC,
                                  o.oppavoircommande_ AS OppAvoirCommande,
                                  avco.refte1 AS AvoirCommandeLibelle 
                           FROM public.opportunity o 
                           LEFT JOIN public.refvalues sta ON (o.oppstatut_ = sta.refid) 
                           LEFT JOIN public.refvalues avco ON (o.oppavoircommande_ = avco.refid) 
                           WHERE ((oppstatut_ IS NOT NULL) AND (o.oppmontantttc_ < 999999.99) AND (o.oppupd>'{0}') AND (o.oppdepprischarg_='{1}'));";
		// {1} is compared with oppdepprischarg_, so only opportunities carrying exactly this
		// identifier are kept.
		sqlOctagri = sqlOctagri.ToFormat(dtRechargement, idChambre);

		int nbEnr = await FillSourceTableFromOctagriAsync(bag, TableToLoad.Main, sqlOctagri);
		if (nbEnr < 0)
			return -1;

		return nbEnr;
	}

	#endregion

	#region Rechargement PRODUCT

	/// <summary>
	/// Fetches PRODUCT rows changed after the reference date that are associated with any of the
	/// three identifiers in mvaprddepartementassocieid_. DISTINCT collapses the duplicates the
	/// inner join creates when a product matches several of them. When products were fetched, it
	/// queues four tariff refresh procedures.
	/// </summary>
	private async Task<int> Reload_ProductAsync(ReloadDataBag bag, CancellationToken cancellationToken)
	{
		// Récupérer la date minimale de modif en tenant compte de la prise en charge du mode de rechargement
		string dtRechargement = bag.GetLastModifForOctagriSqlCommand();

		// Récupérer les données dans OCTAGRI
		string sqlOctagri = @"SELECT DISTINCT p.prdid AS PrdId,
                                  p.prdname AS PrdName, 
                                  p.prdidentifianttechnique_ AS PrdIdentifiantTechnique, 
                                  p.prdcodeproduit_ AS PrdCodeProduit, 
                                  p.prdprice AS PrdPrice, 
                                  p.prdinactif_ AS PrdInactif, 
                                  p.prddesignationcourte_ AS PrdDesignationCourte, 
                                  p.prddescriptif_ AS PrdDescriptif, 
                                  p.prddatedebutvalidite_ AS PrdDateDebutValidite, 
                                  p.prddatefinvalidite_ AS PrdDateFinValidite, 
                                  p.prddatelimite_ AS PrdDateLimite, 
                                  p.prdcodetvaid_ AS PrdCodeTvaId, 
                                  tva.refte1 AS CodeTvaLibelle, 
                                  p.prdchamptva_ AS PrdChampTva, 
                                  p.prdchamptvaexonere_ AS PrdChampTvaExonere, 
                                  p.prdtypologieid_ AS PrdTypologieId, 
                                  typo.refte1 as TypologieLibelle, 
                                  p.prdstatut_ AS PrdStatut, 
                                  sta.refte1 As StatutLibelle, 
                                  p.prdsynchrobus_ AS PrdSynchroBus, 
                                  p.prdcreid AS PrdCreId, 
                                  p.prdmodid AS PrdModId, 
                                  p.prdcrdt AS PrdCrDt, 
                                  p.prdupd AS PrdUpD, 
                                  p.prdtheme_ AS PrdTheme, 
                                  th.refte1 As ThemeLibelle, 
                                  p.prdsoustheme_ AS PrdSousTheme, 
                                  sth.refte1 As SousThemeLibelle,
                                  p.prdcodeexterne_ AS PrdCodeExterne
                           FROM public.product p 
                           INNER JOIN public.mvaprddepartementassocieid_ chab ON (p.prdid=chab.mvacolid) 
                           LEFT JOIN public.refvalues tva ON (p.prdcodetvaid_ = tva.refid) 
                           LEFT JOIN public.refvalues typo ON (p.prdtypologieid_ = typo.refid) 
                           LEFT JOIN public.refvalues sta ON (p.prdstatut_ = sta.refid) 
                           LEFT JOIN public.refvalues th ON (p.prdtheme_ = th.refid) 
                           LEFT JOIN public.refvalues sth ON (p.prdsoustheme_ = sth.refid)
                           WHERE ((p.prdupd>'{0}') AND (chab.mvatext='{1}' OR chab.mvatext='{2}' OR chab.mvatext='{3}'));";
		// The identifiers fill the OR filter on chab.mvatext, in the order CARA, CDA57, CA52.
		sqlOctagri = sqlOctagri.ToFormat(dtRechargement, IdCARAGrandEst, IdCDA57GrandEst, IdCA52GrandEst);

		int nbEnr = await FillSourceTableFromOctagriAsync(bag, TableToLoad.Main, sqlOctagri);
		if (nbEnr < 0)
			return -1;

		// Ajouter en table post chargement instruction pour le rechargement de la table TARIF_PRODUIT
		if (nbEnr > 0)
		{
			// One refresh call per accounting code, each with its own fixed start date string,
			// formatted with the invariant culture. They run after the product bulk copy within
			// the same transaction.
			bag.PostLoadCommands.Add("EXEC octagri.sp_Refresh_TARIF_IdentifiantTechnique @CdComptabilite='{0}', @DtDebOctagri='{1}';".ToFormatInvariant("CAR", "01/01/2014"));
			bag.PostLoadCommands.Add("EXEC octagri.sp_Refresh_TARIF_IdentifiantTechnique @CdComptabilite='{0}', @DtDebOctagri='{1}';".ToFormatInvariant("CAI", "01/12/2015"));
			bag.PostLoadCommands.Add("EXEC octagri.sp_Refresh_TARIF_IdentifiantTechnique @CdComptabilite='{0}', @DtDebOctagri='{1}';".ToFormatInvariant("C57", "01/01/2022"));
			bag.PostLoadCommands.Add("EXEC octagri.sp_Refresh_TARIF_IdentifiantTechnique @CdComptabilite='{0}', @DtDebOctagri='{1}';".ToFormatInvariant("C52", "01/01/2022"));
		}

		return nbEnr;
	}

	#endregion

	#region Rechargement TARIF_PRODUIT

	/// <summary>
	/// Fetches TARIF_PRODUIT rows changed after the reference date whose product is associated with
	/// any of the three identifiers, through two inner joins. The change filter applies to tp_upd,
	/// so a tariff is refetched only when the tariff row itself changed.
	/// </summary>
	private async Task<int> Reload_Tarif_ProduitAsync(ReloadDataBag bag, CancellationToken cancellationToken)
	{
		// Récupérer la date minimale de modif en tenant compte de la prise en charge du mode de rechargement
		string dtRechargement = bag.GetLastModifForOctagriSqlCommand();

		// Récupérer les données dans OCTAGRI
		string sqlOctagri = @"SELECT t.tp_id AS TpId, 
                                  t.tp_produit AS TpProduit, 
                                  t.tp_pu_ht AS TpPuHt, 
                                  t.tp_datedebutvalidite AS TpDateDebutValidite, 
                                  t.tp_datefinvalidite AS TpDateFinValidite, 
                                  t.tp_creid AS TpCreId, 
                                  t.tp_crdt AS TpCrDt, 
                                  t.tp_modid AS TpModId, 
                                  t.tp_upd AS TpUpD 
                           FROM public.tarifproduit_ t 
                           INNER JOIN public.product prd ON (t.tp_produit=prd.prdid) 
                           INNER JOIN public.mvaprddepartementassocieid_ chab ON (prd.prdid=chab.mvacolid) 
                           WHERE ((t.tp_upd>'{0}') AND (chab.mvatext='{1}' OR chab.mvatext='{2}' OR chab.mvatext='{3}'));";
		// The same three identifiers and order as for PRODUCT, so tariffs follow the same product
		// scope.
		sqlOctagri = sqlOctagri.ToFormat(dtRechargement, IdCARAGrandEst, IdCDA57GrandEst, IdCA52GrandEst);

		int nbEnr = await FillSourceTableFromOctagriAsync(bag, TableToLoad.Main, sqlOctagri);
		if (nbEnr < 0)
			return -1;

		return nbEnr;
	}

	#endregion

	#region Sous-classe privée de stockage des infos nécessaires à au traitement des données

	/// <summary>
	/// Holds everything one table reload needs. It keeps the empty target-shaped DataTables that
	/// the fetches fill, the pre-load and post-load SQL lists, the reference date for change
	/// filters, and the date formats of both databases. Built once per table in
	/// InternalMainTableReloadAsync, it is then read by the fetch methods and by the transaction
	/// that runs its contents.
	/// </summary>
	private class ReloadDataBag
	{
		#region Champs et propriétés
		private readonly SuiviMajOctagriId _tableName;
		private readonly string _pkName;
		private readonly OctagriTableType _tableType;
		/// <summary>
		/// Readonly, yet the constructor may switch it from an incremental mode to ReloadTotal.
		/// Every later decision uses the switched value, including AddPreCleanCommands and the
		/// tracking record.
		/// </summary>
		private readonly ModeRechargementOctagri _modeRechargement;
		private readonly DataTable _mainDataTable;
		private readonly DataTable _adresseDataTable;
		private readonly List<string> _preLoadCommands;
		private readonly List<string> _postLoadCommands;
		private readonly ISuiviMajOctagriRepository _repo;
		private readonly CancellationToken _cancellationToken;
		/// <summary>
		/// Lower bound for every change-date filter of this table: a fixed sentinel in a total
		/// reload, otherwise the latest recorded modification date.
		/// </summary>
		private readonly DateTime _dtLastModif;
		/// <summary>
		/// Format used when the tracking update SQL is generated for Elevage.
		/// </summary>
		private readonly string _elevageDateFormat;
		/// <summary>
		/// Format used for every date literal inserted into source queries and into the ENTERPRISE
		/// procedure call.
		/// </summary>
		private readonly string _octagriDateFormat;

		public SuiviMajOctagriId TableName => _tableName;
		public OctagriTableType TableType => _tableType;
		public ModeRechargementOctagri ModeRechargement => _modeRechargement;
		public DataTable MainDataTable => _mainDataTable;
		public DataTable AdresseDataTable => _adresseDataTable;
		public List<string> PreLoadCommands => _preLoadCommands;
		public List<string> PostLoadCommands => _postLoadCommands;
		public CancellationToken CancellationToken => _cancellationToken;
		/// <summary>
		/// True when there is at least one row or command. Once TableReloadFromOctagriAsync has
		/// queued the tracking update, this is true even when no source row was fetched.
		/// </summary>
		public bool HasData => NbActions > 0;
		/// <summary>
		/// Total work items, used as the denominator in progress logs. Example: 300 main rows, 600
		/// address rows, 2 pre-load and 4 post-load commands give 906.
		/// </summary>
		public long NbActions
		{
			get
			{
				long retour = 0;
				retour += _mainDataTable.Rows.Count;
				retour += _adresseDataTable.Rows.Count;
				retour += _preLoadCommands.Count;
				retour += _postLoadCommands.Count;

				return retour;
			}
		}

		#endregion

		/// <summary>
		/// Validates the arguments, builds empty DataTables for octagri.&lt;table&gt; and
		/// octagri.ADRESSE from Elevage, and reads both databases' date formats. It then picks the
		/// reference date. ReloadTotal uses the sentinel. Any other mode reads the tracking row: if
		/// none exists, the bag switches to ReloadTotal; otherwise it uses the maximum recorded
		/// modification date, or the sentinel when that is null.
		/// </summary>
		public ReloadDataBag(IServiceProvider serviceProvider, SuiviMajOctagriId tableName, string pkName, OctagriTableType tableType, ModeRechargementOctagri modeRechargement,
							 CancellationToken cancellationToken)
		{
			ArgumentNullException.ThrowIfNull(serviceProvider, nameof(serviceProvider));
			ArgumentNullException.ThrowIfNull(tableName, nameof(tableName));
			ArgumentNullException.ThrowIfNull(cancellationToken, nameof(cancellationToken));
			// NonDefini is rejected here as well as in both callers, with an ArgumentNullException
			// carrying the parameter name.
			if (modeRechargement == ModeRechargementOctagri.NonDefini)
				throw new ArgumentNullException(nameof(modeRechargement));

			var dbStore = serviceProvider.GetRequiredService<IDbStore>();
			var suiviMajOctagriRepository = serviceProvider.GetRequiredService<ISuiviMajOctagriRepository>();

			// Créer un worker assocé à la connexion pour la base de données ELEVAGE
			// pour obtenir les DataTable vides et le format de date
			using var dbElevage = dbStore.NewWorker<SqlServerDapperWorker>(LordarenDatabases.Elevage);

			_tableName = tableName;
			_pkName = pkName;
			_tableType = tableType;
			_modeRechargement = modeRechargement;
			// The column names of these tables decide which query aliases can be copied in
			// FillSourceTableFromOctagriAsync.
			_mainDataTable = dbElevage.GetEmptyDataTableFrom($"octagri.{tableName}");
			_adresseDataTable = dbElevage.GetEmptyDataTableFrom($"octagri.ADRESSE");
			_preLoadCommands = new List<string>();
			_postLoadCommands = new List<string>();
			_repo = suiviMajOctagriRepository;
			_cancellationToken = cancellationToken;
			// The Elevage worker is used only here, for the table shapes and the format, and is
			// disposed when the constructor ends.
			_elevageDateFormat = dbElevage.DBDateFormat;

			// Obtenir le format de date utilisé par le serveur OCTAGRI postgre
			using (var dbOctagri = dbStore.NewSelectOnlyWorker<PostgreSqlDapperWorker>(LordarenDatabases.OctagriProd))
			{
				// A short-lived select-only worker on the source database, opened only to read its
				// date format.
				_octagriDateFormat = dbOctagri.DBDateFormat;
			}
			// Sentinel used as the "from the beginning" date. Every real change date is expected
			// to be later, so the strict greater-than filters return all rows.
			var dtOctagriEmptyValue = new DateTime(1800, 1, 1, 0, 0, 0);

			// Obtenir la date de dernière modif de la table (si mode de chargement incrémental)
			if (_modeRechargement == ModeRechargementOctagri.ReloadTotal)
			{
				_dtLastModif = dtOctagriEmptyValue;
			}
			else
			{
				// Validation de l'existence d'une ligne de suivi pour cette table
				// Si aucune, on renvoie une date minimale pour obtenir l'ensemble des données
				// et on passe en mode ReloadTotal
				var suiviRecord = Task.Run(() => suiviMajOctagriRepository.GetByIdAsync(tableName, cancellationToken)).GetAwaiter().GetResult();
				// No tracking row means the table was never loaded. The bag treats this as a total
				// reload: the table is truncated and everything is fetched.
				if (suiviRecord is null)
				{
					// Changing the mode here makes AddPreCleanCommands choose TRUNCATE and makes
					// AddMajSuiviCommand record ReloadTotal, even though the caller asked for an
					// incremental reload.
					_modeRechargement = ModeRechargementOctagri.ReloadTotal;
					_dtLastModif = dtOctagriEmptyValue;
				}
				else
				{
					// The constructor cannot await, so the repository call runs on the thread pool
					// and the constructor blocks until it completes.
					var dtlastupd = Task.Run(() => suiviMajOctagriRepository.GetMaxDateLastModifAsync(tableName, cancellationToken)).GetAwaiter().GetResult();
					if (dtlastupd.HasValue)
						_dtLastModif = dtlastupd.Value;
					else
						_dtLastModif = dtOctagriEmptyValue;
				}
			}
		}

		/// <summary>
		/// Reference date formatted for source queries. The sentinel is rendered in the same format
		/// as real dates.
		/// </summary>
		public string GetLastModifForOctagriSqlCommand()
		{
			return GetDateForOctagriSqlCommand(_dtLastModif);
		}
		/// <summary>
		/// Uses DateTime.ToString with the source database's format string, under the current
		/// culture.
		/// </summary>
		public string GetDateForOctagriSqlCommand(DateTime date)
		{
			return date.ToString(_octagriDateFormat);
		}

		/// <summary>
		/// Queues the commands that clear stale target rows before the bulk copies. ReloadTotal
		/// truncates the table and deletes every address of this table type. Other modes delete
		/// only the rows whose keys were just fetched, plus their addresses. Call it only after the
		/// fetch, because the keyed deletes are built from the main DataTable's current rows.
		/// </summary>
		public void AddPreCleanCommands()
		{
			if (_modeRechargement == ModeRechargementOctagri.ReloadTotal)
			{
				// Ajouter la commande de suppression complète de la table dans ELEVAGE
				_preLoadCommands.Add("TRUNCATE TABLE octagri." + _tableName.Id + ";");

				// Supprimer l'ensemble des adresses associées au type de la table si ce n'est pas "None"
				if (_tableType != OctagriTableType.None)
				{
					// Addresses are shared across table types in octagri.ADRESSE, so only the rows
					// tagged with this TypeTable are removed. In a total reload the truncate is
					// queued even when nothing was fetched, which leaves the target table empty.
					_preLoadCommands.Add($"DELETE FROM octagri.ADRESSE WHERE TypeTable={(int)_tableType};");
				}
			}
			else
			{
				// Keys are grouped 250 per IN list to keep each DELETE statement bounded. With
				// zero fetched rows no list is produced and no delete is queued.
				var inClauses = BuildSqlInClauses(_mainDataTable, _pkName, 250);

				// Ajouter les commandes de suppression conditionnelle de la table dans ELEVAGE
				foreach (var inClause in inClauses)
				{
					// One DELETE per IN list against the main table, matched on the primary key
					// column given in the table list.
					string sqlclean = $@"DELETE 
                             FROM octagri.{_tableName.Id} 
                             WHERE {_pkName} {inClause};";

					_preLoadCommands.Add(sqlclean.Flatten());
				}

				// Supprimer l'ensemble des adresses associées
				if (_tableType == OctagriTableType.None) return;

				// Ajouter les commandes de suppression conditionnelle de la table dans ELEVAGE
				foreach (var inClause in inClauses)
				{
					// Address rows are matched on OctParentId with the same key lists, restricted
					// to this table type. This keeps rows with the same parent key but belonging
					// to another table untouched.
					string sqlclean = $@"DELETE 
                             FROM octagri.ADRESSE 
                             WHERE ((OctParentId {inClause}) AND (TypeTable={(int)_tableType}));";

					_preLoadCommands.Add(sqlclean.Flatten());
				}
			}
		}
		/// <summary>
		/// Queues the SQL that records this reload in the tracking table, built by the repository
		/// from the table id, the effective mode and the fetched row count. It is appended after
		/// the table's own procedures, so it runs last in the transaction.
		/// </summary>
		public void AddMajSuiviCommand(int nbEnr)
		{
			var sm = SuiviMajOctagri.Create(_tableName, _modeRechargement, nbEnr);
			_postLoadCommands.Add(_repo.GetSqlCommand(sm, _elevageDateFormat));
		}

		/// <summary>
		/// Turns the key column of the given table into "IN (...)" fragments of at most
		/// maxValuesPerClause values each. Example: 600 rows with a maximum of 250 give three
		/// fragments holding 250, 250 and 100 values. A null or empty table gives an empty list.
		/// </summary>
		private static List<string> BuildSqlInClauses(DataTable? table, string pkName, int maxValuesPerClause)
		{
			var retour = new List<string>();
			if (table is null | table!.Rows.Count == 0) return retour;

			var sqlValues = new List<string>();
			foreach (DataRow row in table.Rows)
			{
				// String keys are quoted with embedded single quotes doubled, so O'Brien becomes
				// 'O''Brien'. Other types are written with ToString and no quotes.
				if (table.Columns[pkName].DataType == typeof(string))
					sqlValues.Add($"'{row[pkName].ToString()?.Replace("'", "''")}'");
				else
					sqlValues.Add(row[pkName].ToString());

				// When a fragment is full it is closed and a fresh value list is started, so no
				// value appears in two fragments.
				if (sqlValues.Count == maxValuesPerClause)
				{
					var lstValues = "IN (" + string.Join(',', sqlValues.ToArray());
					lstValues += ")";
					retour.Add(lstValues);

					// Re-Raz de la liste des valeurs
					sqlValues = [];
				}
			}

			// Pour la dernière liste de valeurs
			if (sqlValues.Count > 0)
			{
				// Emits the remaining partial fragment. Its absence would silently skip deleting
				// the last keys.
				var lstValues = "IN (" + string.Join(',', sqlValues.ToArray());
				lstValues += ")";
				retour.Add(lstValues);
			}

			return retour;
		}
	}
	/// <summary>
	/// Selects the bag DataTable that a fetch or bulk copy works on. Main maps to octagri.&lt;table
	/// id&gt; and Adresse to the shared octagri.ADRESSE table.
	/// </summary>
	private enum TableToLoad
	{
		Main = 0,
		Adresse = 1,
	}

	#endregion
}
