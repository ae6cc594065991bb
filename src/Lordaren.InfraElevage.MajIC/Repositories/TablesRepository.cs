/*
 * Lists the tables of one MajIC element ordered by IdTable, which is the order the infocentre
 * loader reloads them in. It also saves a table's last-reload date, row count and duration.
 */
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Lordaren.InfraElevage.MajIC.DataModels;
using Lordaren.InfraElevage.MajIC.StrongIds;

namespace Lordaren.InfraElevage.MajIC.Repositories;

/// <summary>
/// Dépôt des tables MajIC (table <c>progs.MAJIC_TABLES</c> de la base INFRA_ELEVAGE).
/// </summary>
public sealed class TablesRepository(IDbStore dbStore) : ITablesRepository
{
	/// <inheritdoc />
	public async Task<IReadOnlyCollection<Table>> GetAllByElementAsync(ElementId elementId, CancellationToken cancellationToken = default)
	{
		using var dbInfra = dbStore.NewSelectOnlyWorker<SqlServerDapperWorker>(LordarenDatabases.InfraElevage);
		// IdElement is filtered on but not selected, so each Table takes its ElementId from the
		// argument.
		var lignes = await dbInfra.QueryAsync<(int IdTable, string Nom, DateTime? DtMaj, long? NbEnr, int? TpsExec)>(
			"SELECT IdTable, Nom, DtMaj, NbEnr, TpsExec FROM progs.MAJIC_TABLES WHERE IdElement=@EId ORDER BY IdTable;", new { elementId.EId }, cancellationToken);

		return [.. lignes.Select(l => new Table
		{
			Id = new(l.IdTable),
			ElementId = elementId,
			Nom = l.Nom,
			DateMaj = l.DtMaj,
			NombreEnregistrements = l.NbEnr,
			TempsExecution = l.TpsExec,
		})];
	}

	/// <inheritdoc />
	public async Task UpdateMajAsync(Table table, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(table);

		using var dbInfra = dbStore.NewWorker<SqlServerDapperWorker>(LordarenDatabases.InfraElevage);
		// Keyed on IdTable alone, and the affected-row count is not checked.
		await dbInfra.ExecuteAsync("UPDATE progs.MAJIC_TABLES SET DtMaj=@DateMaj, NbEnr=@NombreEnregistrements, TpsExec=@TempsExecution WHERE IdTable=@TId;",
			new { table.Id.TId, table.DateMaj, table.NombreEnregistrements, table.TempsExecution }, cancellationToken: cancellationToken);
	}
}
