/*
 * Reads MajIC elements from the InfraElevage database, either one by id or all those linked to a
 * programme in the link table's Ordre. It also writes back an element's last-reload date, row
 * count and duration. Both reads share one SELECT prefix and one mapping helper.
 */
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Lordaren.InfraElevage.MajIC.DataModels;
using Lordaren.InfraElevage.MajIC.StrongIds;

namespace Lordaren.InfraElevage.MajIC.Repositories;

/// <summary>
/// Dépôt des éléments MajIC (tables <c>progs.MAJIC_ELEMENTS</c> et <c>progs.MAJIC_PROGRAMMES_ELEMENTS</c> de la base INFRA_ELEVAGE).
/// </summary>
public sealed class ElementsRepository(IDbStore dbStore) : IElementsRepository
{
	/// <summary>
	/// The JOIN and WHERE clauses appended after this prefix rely on the e alias.
	/// </summary>
	private const string Select = "SELECT e.IdElement, e.Libelle, e.DtMaj, e.NbEnr, e.TpsExec FROM progs.MAJIC_ELEMENTS e";

	/// <inheritdoc />
	public async Task<Element?> GetByIdAsync(ElementId id, CancellationToken cancellationToken = default) =>
		(await QueryAsync($"{Select} WHERE e.IdElement=@EId;", new { id.EId }, cancellationToken)).SingleOrDefault();

	/// <inheritdoc />
	public Task<IReadOnlyCollection<Element>> GetAllByProgrammeAsync(ProgrammeId programmeId, CancellationToken cancellationToken = default) =>
		QueryAsync($"{Select} JOIN progs.MAJIC_PROGRAMMES_ELEMENTS pe ON pe.IdElement=e.IdElement WHERE pe.IdProgramme=@PId ORDER BY pe.Ordre;",
			new { programmeId.PId }, cancellationToken);

	/// <inheritdoc />
	public async Task UpdateMajAsync(Element element, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(element);

		using var dbInfra = dbStore.NewWorker<SqlServerDapperWorker>(LordarenDatabases.InfraElevage);
		// Overwrites DtMaj, NbEnr and TpsExec on the row with the element's id. The affected-row
		// count is not checked, so an unknown id passes unnoticed.
		await dbInfra.ExecuteAsync("UPDATE progs.MAJIC_ELEMENTS SET DtMaj=@DateMaj, NbEnr=@NombreEnregistrements, TpsExec=@TempsExecution WHERE IdElement=@EId;",
			new { element.Id.EId, element.DateMaj, element.NombreEnregistrements, element.TempsExecution }, cancellationToken: cancellationToken);
	}

	/// <summary>
	/// Runs the given SQL through a select-only worker and maps each row to an Element. The tuple
	/// fields must stay in the same order as the Select columns. GetByIdAsync applies
	/// SingleOrDefault to this result, so it returns null when no row matches and throws
	/// InvalidOperationException when two rows share an id.
	/// </summary>
	private async Task<IReadOnlyCollection<Element>> QueryAsync(string sql, object param, CancellationToken cancellationToken)
	{
		using var dbInfra = dbStore.NewSelectOnlyWorker<SqlServerDapperWorker>(LordarenDatabases.InfraElevage);
		var lignes = await dbInfra.QueryAsync<(int IdElement, string Libelle, DateTime? DtMaj, long? NbEnr, int? TpsExec)>(sql, param, cancellationToken);

		return [.. lignes.Select(l => new Element
		{
			Id = new(l.IdElement),
			Libelle = l.Libelle,
			DateMaj = l.DtMaj,
			NombreEnregistrements = l.NbEnr,
			TempsExecution = l.TpsExec,
		})];
	}
}
