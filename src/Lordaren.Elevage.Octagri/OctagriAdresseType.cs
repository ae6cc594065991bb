namespace Lordaren.Elevage.Octagri;

/// <summary>
/// Type d'une adresse OCTAGRI (colonne TypeAdresse de <c>octagri.ADRESSE</c>).
/// </summary>
public enum OctagriAdresseType
{
	None = 0,
	SiegeSocial = 1,
	Correspondance = 2,
	Facturation = 3,
	Livraison = 4,
}
