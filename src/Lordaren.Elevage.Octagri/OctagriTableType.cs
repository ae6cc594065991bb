namespace Lordaren.Elevage.Octagri;

/// <summary>
/// Type d'une table OCTAGRI, qui classe ses adresses dans <c>octagri.ADRESSE</c> (colonne TypeTable).
/// </summary>
public enum OctagriTableType
{
	None = 0,
	Tiers = 1,
	Cheptel = 2,
	Epci = 3,
}
