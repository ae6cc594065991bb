/*
 * Reloads MajIC elements by running each table's stored SQL statements on the EdeNew database,
 * then saves timings and row counts through the three MajIC repositories. A programme id is first
 * expanded into its ordered element ids, which then go to the list overload. That overload fetches
 * each element again, reloads it in its own transaction and counts it as processed or in error in
 * the returned BilanMajInfocentre. One EdeNew worker is opened in the constructor and shared by
 * every element until Dispose.
 */
using System.Diagnostics;
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using GallaTor.Domain.Authorization.StrongIds;
using GallaTor.Logging;
using Lordaren.Core.Data;
using Lordaren.InfraElevage.MajIC.DataModels;
using Lordaren.InfraElevage.MajIC.Repositories;
using Lordaren.InfraElevage.MajIC.StrongIds;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Lordaren.ReloadProcess.Infocentre;

/// <summary>
/// Rechargement de l'infocentre BELTEREX (MajIC) : exécute sur la base EDE les instructions SQL des tables des éléments,
/// puis enregistre dans INFRA_ELEVAGE la date, le nombre d'enregistrements et le temps d'exécution (en millisecondes)
/// de chaque instruction, table et élément. Un élément en erreur est annulé ; les suivants sont traités.
/// </summary>
public sealed class InfocentreLoader : BaseMessageLogging, IDisposable
{
	private readonly IElementsRepository _eltsRepo;
	private readonly ITablesRepository _tblRepo;
	private readonly IInstructionsRepository _instrRepo;
	/// <summary>
	/// Opened once in the constructor and released only by Dispose, so every element of every call
	/// uses this same worker.
	/// </summary>
	private readonly SqlServerDapperWorker _dbEde;

	/// <summary>
	/// Constructeur de <see cref="InfocentreLoader"/>.
	/// </summary>
	/// <param name="serviceProvider">Le service provider qui fournit les dépôts MajIC et les bases.</param>
	/// <param name="logger">Le logger à utiliser pour les traces.</param>
	public InfocentreLoader(IServiceProvider serviceProvider, ILogger? logger) : base(logger)
	{
		ArgumentNullException.ThrowIfNull(serviceProvider);

		_eltsRepo = serviceProvider.GetRequiredService<IElementsRepository>();
		_tblRepo = serviceProvider.GetRequiredService<ITablesRepository>();
		_instrRepo = serviceProvider.GetRequiredService<IInstructionsRepository>();
		_dbEde = serviceProvider.GetRequiredService<IDbStore>().NewWorker<SqlServerDapperWorker>(LordarenDatabases.EdeNew, 0);
	}

	/// <summary>
	/// Recharge les éléments du programme, dans leur ordre.
	/// </summary>
	public async Task<BilanMajInfocentre> TraitementMajAsync(ProgrammeId programmeId, UserId userId, CancellationToken cancellationToken)
	{
		var elements = await _eltsRepo.GetAllByProgrammeAsync(programmeId, cancellationToken);
		if (elements.Count == 0)
		{
			Logger?.LogError("Aucun élément MajIC n'est rattaché au programme '{ProgrammeId}'.", programmeId);
			// An empty programme is reported as one error rather than as zero processed elements.
			return new BilanMajInfocentre { NombreErreur = 1 };
		}

		// Only the ids are passed on, so the list overload reads each element from the repository
		// again.
		return await TraitementMajAsync(elements.Select(e => e.Id), userId, cancellationToken);
	}

	/// <summary>
	/// Recharge les éléments listés, dans l'ordre de la liste.
	/// </summary>
	public async Task<BilanMajInfocentre> TraitementMajAsync(IEnumerable<ElementId> elements, UserId userId, CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(elements);

		var bilan = new BilanMajInfocentre();
		foreach (var eltId in elements)
		{
			// A missing element is logged and counted as an error, and the loop moves on to the
			// next id. An id listed twice is reloaded twice.
			var elt = await _eltsRepo.GetByIdAsync(eltId, cancellationToken);
			if (elt is null)
			{
				Logger?.LogError("Impossible de trouver dans la base INFRA_ELEVAGE un élément MajIC dont l'identifiant est '{ElementId}'.", eltId);
				bilan.NombreErreur++;
			}
			else if (await RechargerElementAsync(elt, cancellationToken))
			{
				bilan.NombreElementsTraites++;
			}
			else
			{
				bilan.NombreErreur++;
			}
		}

		// For example, four ids with one unknown and one failing give 2 reloaded and 2 in error.
		Logger?.LogInformation("Rechargement terminé : {NbTraites} élément(s) rechargé(s), {NbErreurs} en erreur.", bilan.NombreElementsTraites, bilan.NombreErreur);
		return bilan;
	}

	/// <inheritdoc />
	public void Dispose() => _dbEde.Dispose();

	private async Task<bool> RechargerElementAsync(Element elt, CancellationToken cancellationToken)
	{
		Logger?.LogInformation("Début du rechargement de l'élément '{ElementId}' ({Libelle}).", elt.Id, elt.Libelle);
		var chronoElt = Stopwatch.StartNew();
		// Tables are fetched before the transaction opens, in IdTable order.
		var tables = await _tblRepo.GetAllByElementAsync(elt.Id, cancellationToken);
		List<Instruction> instructions = [];
		// Every statement of every table of the element runs in this one transaction, so a failure
		// in any table undoes the whole element.
		var transactionId = _dbEde.BeginTransaction();
		try
		{
			foreach (var tbl in tables)
			{
				var chronoTbl = Stopwatch.StartNew();
				foreach (var instr in await _instrRepo.GetAllByTableAsync(tbl.Id, cancellationToken))
				{
					Logger?.LogInformation("{Table} => Exécution de l'instruction {Ordre}.", tbl.Nom, instr.Ordre);
					var chronoInstr = Stopwatch.StartNew();
					// The value returned by ExecuteAsync is stored as the instruction's row count.
					// The instruction is only queued here and is written to INFRA_ELEVAGE after
					// the commit.
					instr.NombreEnregistrements = await _dbEde.ExecuteAsync(instr.InstructionSql, cancellationToken: cancellationToken);
					instr.TempsExecution = (int)chronoInstr.ElapsedMilliseconds;
					instr.DateMaj = DateTime.Now;
					instructions.Add(instr);
				}

				// The row count comes from a COUNT(*) run inside the same transaction, so it
				// includes the uncommitted changes. The table's time covers loading its
				// instructions, running them and this count.
				tbl.NombreEnregistrements = await _dbEde.ExecuteScalarAsync<long>($"SELECT COUNT(*) FROM {tbl.Nom};", cancellationToken: cancellationToken);
				tbl.TempsExecution = (int)chronoTbl.ElapsedMilliseconds;
				tbl.DateMaj = DateTime.Now;
				Logger?.LogInformation("Table {Table} rechargée : {NbEnr} enregistrements.", tbl.Nom, tbl.NombreEnregistrements);
			}

			_dbEde.CommitTransaction(transactionId);
		}
		catch (Exception ex)
		{
			// Any exception rolls back the element. Cancellation is rethrown and ends the whole
			// run, while any other error makes this element fail and lets the caller go on to the
			// next one.
			_dbEde.RollbackTransaction(transactionId);
			if (ex is OperationCanceledException)
			{
				throw;
			}

			Logger?.LogError(ex, "Annulation du rechargement de l'élément '{ElementId}' suite à une erreur.", elt.Id);
			return false;
		}

		// Every table's count was set inside the loop, so the sum has no nulls. For example, 100,
		// 250 and 0 give 350, and an element with no tables gets 0.
		elt.NombreEnregistrements = tables.Sum(t => t.NombreEnregistrements);
		// Measured before the tracking writes below, so it covers loading the tables and running
		// the transaction.
		elt.TempsExecution = (int)chronoElt.ElapsedMilliseconds;
		elt.DateMaj = DateTime.Now;
		// Tracking rows are written only after a successful commit, in order: instructions, then
		// tables, then the element. Each write goes through its repository's own worker, outside
		// the EdeNew transaction.
		foreach (var instr in instructions)
		{
			await _instrRepo.UpdateMajAsync(instr, cancellationToken);
		}
		foreach (var tbl in tables)
		{
			await _tblRepo.UpdateMajAsync(tbl, cancellationToken);
		}
		await _eltsRepo.UpdateMajAsync(elt, cancellationToken);

		Logger?.LogInformation("Elément '{ElementId}' rechargé en {TpsExec} ms : {NbEnr} enregistrements.", elt.Id, elt.TempsExecution, elt.NombreEnregistrements);
		return true;
	}
}
