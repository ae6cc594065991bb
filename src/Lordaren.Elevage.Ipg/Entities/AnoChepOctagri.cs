using Lordaren.Elevage.Ipg.StrongIds;
using Lordaren.Elevage.Octagri;

namespace Lordaren.Elevage.Ipg.Entities;

/// <summary>
/// Une anomalie entre un cheptel BELTEREX et OCTAGRI.
/// </summary>
public sealed class AnoChepOctagri
{
	/// <summary>
	/// Statut d'une anomalie détectée, à traiter.
	/// </summary>
	public const char StatutATraiter = 'A';

	public AnoChepOctagriId Id { get; set; }
	public string CodeAnomalie { get; set; } = string.Empty;
	public string Libelle { get; set; } = string.Empty;
	public char Statut { get; set; }
	public DateTime DtDetection { get; set; }

	/// <summary>
	/// L'anomalie relevée par un contrôle en échec.
	/// </summary>
	public static AnoChepOctagri Create(TiersOctagriCheckResult checkResult)
	{
		ArgumentNullException.ThrowIfNull(checkResult);
		var code = checkResult.CodeAnomalie ?? throw new ArgumentException("Le contrôle n'a pas relevé d'anomalie.", nameof(checkResult));

		return new()
		{
			Id = new AnoChepOctagriId(checkResult.TiersId.TId, code),
			CodeAnomalie = code,
			Libelle = checkResult.Libelle ?? string.Empty,
			Statut = StatutATraiter,
			DtDetection = DateTime.Now,
		};
	}
}
