using Lordaren.Elevage.Ipg.StrongIds;

namespace Lordaren.Elevage.Octagri;

/// <summary>
/// Ensemble d'anomalies de tiers (les anomalies à ignorer, par exemple).
/// </summary>
public sealed class AnomalieTiersSet
{
	private readonly HashSet<AnoChepOctagriId> _anomalies = [];

	/// <summary>
	/// Ajoute une anomalie.
	/// </summary>
	public void Add(AnoChepOctagriId id, string codeAnomalie) => _anomalies.Add(id with { CodeAnomalie = codeAnomalie });

	/// <summary>
	/// Vrai si l'anomalie fait partie de l'ensemble.
	/// </summary>
	public bool Contains(AnoChepOctagriId id) => _anomalies.Contains(id);
}
