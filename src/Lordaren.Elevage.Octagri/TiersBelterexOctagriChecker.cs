using Lordaren.Core.StrongIds;

namespace Lordaren.Elevage.Octagri;

/// <summary>
/// Contrôle qu'un tiers BELTEREX (cheptel) a sa fiche dans OCTAGRI.
/// </summary>
public sealed class TiersBelterexOctagriChecker(IServiceProvider serviceProvider)
{
	/// <summary>
	/// Contrôle le tiers ; une anomalie de <paramref name="anomaliesIgnorees"/> n'est pas relevée.
	/// </summary>
	public Task<TiersOctagriCheckResult> CheckTiersAsync(TiersId tiersId, AnomalieTiersSet anomaliesIgnorees, CancellationToken cancellationToken = default) =>
		throw new NotImplementedException();
}
