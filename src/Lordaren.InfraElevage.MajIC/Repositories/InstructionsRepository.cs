/*
 * Loads the SQL instructions of one MajIC table in ascending Ordre and saves each instruction's
 * last-run date, row count and duration. The table id plus Ordre identify each row.
 */
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Lordaren.InfraElevage.MajIC.DataModels;
using Lordaren.InfraElevage.MajIC.StrongIds;

namespace Lordaren.InfraElevage.MajIC.Repositories;

/// <summary>
/// Dépôt des instructions SQL MajIC (table <c>progs.MAJIC_INSTRUCTIONSQL</c> de la base INFRA_ELEVAGE).
/// </summary>
public sealed class InstructionsRepository(IDbStore dbStore) : IInstructionsRepository
{
	/// <inheritdoc />
	public async Task<IReadOnlyCollection<Instruction>> GetAllByTableAsync(TableId tableId, CancellationToken cancellationToken = default)
	{
		using var dbInfra = dbStore.NewSelectOnlyWorker<SqlServerDapperWorker>(LordarenDatabases.InfraElevage);
		// CdTable is filtered on but not selected, so each Instruction takes its TableId from the
		// argument instead.
		var lignes = await dbInfra.QueryAsync<(int Ordre, string InstructionSql, DateTime? DtMaj, long? NbEnr, int? TpsExec)>(
			"SELECT Ordre, InstructionSql, DtMaj, NbEnr, TpsExec FROM progs.MAJIC_INSTRUCTIONSQL WHERE CdTable=@TId ORDER BY Ordre;", new { tableId.TId }, cancellationToken);

		// The Ordre sort is what lets the infocentre loader execute a table's statements in
		// sequence.
		return [.. lignes.Select(l => new Instruction
		{
			TableId = tableId,
			Ordre = l.Ordre,
			InstructionSql = l.InstructionSql,
			DateMaj = l.DtMaj,
			NombreEnregistrements = l.NbEnr,
			TempsExecution = l.TpsExec,
		})];
	}

	/// <inheritdoc />
	public async Task UpdateMajAsync(Instruction instruction, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(instruction);

		using var dbInfra = dbStore.NewWorker<SqlServerDapperWorker>(LordarenDatabases.InfraElevage);
		// Updates the single row that matches CdTable and Ordre, so both values must come
		// unchanged from the loaded instruction. The affected-row count is not checked.
		await dbInfra.ExecuteAsync("UPDATE progs.MAJIC_INSTRUCTIONSQL SET DtMaj=@DateMaj, NbEnr=@NombreEnregistrements, TpsExec=@TempsExecution WHERE CdTable=@TId AND Ordre=@Ordre;",
			new { instruction.TableId.TId, instruction.Ordre, instruction.DateMaj, instruction.NombreEnregistrements, instruction.TempsExecution },
			cancellationToken: cancellationToken);
	}
}
