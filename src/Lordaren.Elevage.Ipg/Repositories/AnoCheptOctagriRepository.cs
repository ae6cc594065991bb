/*
 * Reads and inserts anomaly rows of ipg.ANO_CHEPT_OCTAGRI in the Elevage database. A read filters
 * on one status and rebuilds each entity with a composite id made of the herd number and the
 * anomaly code. An insert writes a whole batch in one transaction and skips pairs that are already
 * stored.
 */
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Lordaren.Elevage.Ipg.Entities;

namespace Lordaren.Elevage.Ipg.Repositories;

/// <summary>
/// Dépôt des anomalies cheptel/OCTAGRI (table <c>ipg.ANO_CHEPT_OCTAGRI</c> de la base ELEVAGE).
/// </summary>
public sealed class AnoCheptOctagriRepository(IDbStore dbStore) : IAnoCheptOctagriRepository
{
	/// <inheritdoc />
	public async Task<IReadOnlyCollection<AnoChepOctagri>> GetAllByStatutAsync(char statut, CancellationToken cancellationToken = default)
	{
		using var dbElevage = dbStore.NewSelectOnlyWorker<SqlServerDapperWorker>(LordarenDatabases.Elevage);
		// Statut is stored as text, so the char is sent as a one-character string and comes back
		// as a string. The tuple fields follow the SELECT column order.
		var lignes = await dbElevage.QueryAsync<(string NumCheptel, string CodeAnomalie, string Libelle, string Statut, DateTime DtDetection)>(
			"SELECT NumCheptel, CodeAnomalie, Libelle, Statut, DtDetection FROM ipg.ANO_CHEPT_OCTAGRI WHERE Statut=@Statut;",
			new { Statut = statut.ToString() }, cancellationToken);

		// Only the first character of the stored status is kept, and an empty stored string would
		// throw IndexOutOfRangeException.
		return [.. lignes.Select(l => new AnoChepOctagri
		{
			Id = new(l.NumCheptel, l.CodeAnomalie),
			CodeAnomalie = l.CodeAnomalie,
			Libelle = l.Libelle,
			Statut = l.Statut[0],
			DtDetection = l.DtDetection,
		})];
	}

	/// <inheritdoc />
	public async Task<bool> InsertManyAsync(IEnumerable<AnoChepOctagri> anomalies, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(anomalies);

		// Une anomalie déjà enregistrée (par un rechargement précédent) est laissée telle quelle, avec son statut
		const string sql = @"INSERT INTO ipg.ANO_CHEPT_OCTAGRI (NumCheptel, CodeAnomalie, Libelle, Statut, DtDetection)
                             SELECT @NumCheptel, @CodeAnomalie, @Libelle, @Statut, @DtDetection
                             WHERE NOT EXISTS (SELECT 1 FROM ipg.ANO_CHEPT_OCTAGRI WHERE NumCheptel=@NumCheptel AND CodeAnomalie=@CodeAnomalie);";

		using var dbElevage = dbStore.NewWorker<SqlServerDapperWorker>(LordarenDatabases.Elevage);
		// All inserts share one transaction, and the commit is reached only if every statement
		// completes.
		var transUid = dbElevage.BeginTransaction();
		foreach (var ano in anomalies)
		{
			await dbElevage.ExecuteAsync(sql, new { ano.Id.NumCheptel, ano.CodeAnomalie, ano.Libelle, Statut = ano.Statut.ToString(), ano.DtDetection },
				cancellationToken: cancellationToken);
		}
		dbElevage.CommitTransaction(transUid);

		// Returns true whenever the loop completes, even when every row was skipped as a
		// duplicate.
		return true;
	}
}
