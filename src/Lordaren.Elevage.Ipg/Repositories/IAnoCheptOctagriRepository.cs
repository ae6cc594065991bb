using Lordaren.Elevage.Ipg.Entities;

namespace Lordaren.Elevage.Ipg.Repositories;

/// <summary>
/// Dépôt des anomalies cheptel/OCTAGRI.
/// </summary>
public interface IAnoCheptOctagriRepository
{
	/// <summary>
	/// Les anomalies d'un statut.
	/// </summary>
	Task<IReadOnlyCollection<AnoChepOctagri>> GetAllByStatutAsync(char statut, CancellationToken cancellationToken = default);

	/// <summary>
	/// Enregistre les anomalies détectées.
	/// </summary>
	Task<bool> InsertManyAsync(IEnumerable<AnoChepOctagri> anomalies, CancellationToken cancellationToken = default);
}
