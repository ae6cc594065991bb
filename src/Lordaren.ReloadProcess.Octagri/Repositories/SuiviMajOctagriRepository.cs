/*
 * Reads the tracking rows of octagri.SUIVI_MAJ in the Elevage database, one row per reloaded table
 * keyed by table name. It also finds a reloaded table's newest modification date and builds the
 * SQL text that replaces a table's tracking row, for a caller to run.
 */
using System.Globalization;
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Lordaren.ReloadProcess.Octagri.Entities;
using Lordaren.ReloadProcess.Octagri.StrongIds;

namespace Lordaren.ReloadProcess.Octagri.Repositories;

/// <summary>
/// Dépôt du suivi des rechargements OCTAGRI (table <c>octagri.SUIVI_MAJ</c> de la base ELEVAGE).
/// </summary>
public sealed class SuiviMajOctagriRepository(IDbStore dbStore) : ISuiviMajOctagriRepository
{
	// La colonne de date de dernière modification OCTAGRI de chaque table rechargée
	private static readonly Dictionary<string, string> ColonnesDateModif = new()
	{
		["ACTOR"] = "ActUpD",
		["ENTERPRISE"] = "EntUpD",
		["LOCATION"] = "LocUpd",
		["LIEUGEOGRAPHIQUE"] = "LgUpD",
		["LIENCODEANALYTIQUE"] = "LaUpD",
		["PRODUCT"] = "PrdUpD",
		["TARIF_PRODUIT"] = "TpUpD",
		["OPPORTUNITY"] = "OppUpd",
		["BAF"] = "BfUpd",
	};

	/// <inheritdoc />
	public async Task<SuiviMajOctagri?> GetByIdAsync(SuiviMajOctagriId id, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(id);

		using var dbElevage = dbStore.NewSelectOnlyWorker<SqlServerDapperWorker>(LordarenDatabases.Elevage);
		// The query does not select NomTable, so Id is left unset by the mapping and is restored
		// from the argument below. No matching row gives null.
		var suivi = (await dbElevage.QueryAsync<SuiviMajOctagri>(
			"SELECT DtMaj, ModeRechargement, NbEnr FROM octagri.SUIVI_MAJ WHERE NomTable=@Id;", new { id.Id }, cancellationToken)).SingleOrDefault();
		if (suivi is not null)
			suivi.Id = id;

		return suivi;
	}

	/// <inheritdoc />
	public async Task<DateTime?> GetMaxDateLastModifAsync(SuiviMajOctagriId id, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(id);

		using var dbElevage = dbStore.NewSelectOnlyWorker<SqlServerDapperWorker>(LordarenDatabases.Elevage);
		// The table name and its date column from the map are inserted into the SQL text. An id
		// missing from the map throws KeyNotFoundException, and MAX over an empty table gives
		// NULL.
		return await dbElevage.ExecuteScalarAsync<DateTime?>($"SELECT MAX({ColonnesDateModif[id.Id]}) FROM octagri.{id.Id};", cancellationToken: cancellationToken);
	}

	/// <inheritdoc />
	public string GetSqlCommand(SuiviMajOctagri suivi, string dateFormat)
	{
		ArgumentNullException.ThrowIfNull(suivi);

		// The date is formatted with the caller's format under the invariant culture, and the mode
		// is written as its integer value.
		var dtMaj = suivi.DtMaj.ToString(dateFormat, CultureInfo.InvariantCulture);
		// Builds the statements but does not run them: a DELETE of the table's rows followed by an
		// INSERT of the new values. Run together, they leave exactly one row for that table name.
		return $"DELETE FROM octagri.SUIVI_MAJ WHERE NomTable='{suivi.Id}'; " +
			$"INSERT INTO octagri.SUIVI_MAJ (NomTable, DtMaj, ModeRechargement, NbEnr) VALUES ('{suivi.Id}', '{dtMaj}', {(int)suivi.ModeRechargement}, {suivi.NbEnr});";
	}
}
