using Lordaren.Elevage.Ipg.StrongIds;
using Lordaren.Elevage.Octagri;

namespace Lordaren.Elevage.Ipg.Entities;

/// <summary>
/// Une anomalie entre un cheptel BELTEREX et OCTAGRI.
/// </summary>
public sealed class AnoChepOctagri
{
	public AnoChepOctagriId Id { get; set; }
	public string CodeAnomalie { get; set; } = string.Empty;
	public string Libelle { get; set; } = string.Empty;
	public char Statut { get; set; }
	public DateTime DtDetection { get; set; }

	/// <summary>
	/// L'anomalie relevée par un contrôle en échec.
	/// </summary>
	public static AnoChepOctagri Create(TiersOctagriCheckResult checkResult) => throw new NotImplementedException();
}
