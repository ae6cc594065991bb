/*
 * Lists the NuCheptel numbers of the active belterex.CHEPTEL rows of one department, read through
 * a select-only worker on the BelterexIpg database.
 */
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using GallaTor.Objets.References;
using Lordaren.Core.Data;

namespace Lordaren.Belterex.Repositories;

/// <summary>
/// Dépôt des cheptels BELTEREX (table <c>belterex.CHEPTEL</c> de la base BELTEREX_IPG).
/// </summary>
public sealed class CheptelsRepository(IDbStore dbStore) : ICheptelsRepository
{
	/// <inheritdoc />
	public async Task<IReadOnlyCollection<string>> GetAllActifsIdAsync(Departement departement, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(departement);

		using var dbIpg = dbStore.NewSelectOnlyWorker<SqlServerDapperWorker>(LordarenDatabases.BelterexIpg);
		// Filters on the department's Code and on Actif=1, sorts by NuCheptel and copies the rows
		// into a new collection, which is empty when no row matches.
		return [.. await dbIpg.QueryAsync<string>(
			"SELECT NuCheptel FROM belterex.CHEPTEL WHERE Departement=@Code AND Actif=1 ORDER BY NuCheptel;", new { departement.Code }, cancellationToken)];
	}
}
