using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Lordaren.Core.StrongIds;
using Lordaren.Elevage.Ipg.StrongIds;
using Microsoft.Extensions.DependencyInjection;

namespace Lordaren.Elevage.Octagri;

/// <summary>
/// Contrôle qu'un tiers BELTEREX (cheptel) a sa fiche dans OCTAGRI.
/// </summary>
public sealed class TiersBelterexOctagriChecker(IServiceProvider serviceProvider)
{
	/// <summary>
	/// Anomalie : aucune entreprise active d'OCTAGRI n'a le numéro de détenteur du cheptel.
	/// </summary>
	public const string CodeSansEntrepriseActive = "SANS_ENT_ACTIVE";

	/// <summary>
	/// Contrôle le tiers ; une anomalie de <paramref name="anomaliesIgnorees"/> n'est pas relevée.
	/// </summary>
	public async Task<TiersOctagriCheckResult> CheckTiersAsync(TiersId tiersId, AnomalieTiersSet anomaliesIgnorees, CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(anomaliesIgnorees);

		using var dbElevage = serviceProvider.GetRequiredService<IDbStore>().NewSelectOnlyWorker<SqlServerDapperWorker>(LordarenDatabases.Elevage);
		var nbEntreprisesActives = await dbElevage.ExecuteScalarAsync<int>(
			"SELECT COUNT(*) FROM octagri.ENTERPRISE WHERE EntNumDet=@TId AND Actif=1;", new { tiersId.TId }, cancellationToken);

		if (nbEntreprisesActives > 0 || anomaliesIgnorees.Contains(new AnoChepOctagriId(tiersId.TId, CodeSansEntrepriseActive)))
			return new TiersOctagriCheckResult(tiersId, true);

		return new TiersOctagriCheckResult(tiersId, false, CodeSansEntrepriseActive,
			$"Aucune entreprise active d'OCTAGRI n'a le numéro de détenteur du cheptel {tiersId}.");
	}
}
