namespace Lordaren.Elevage.Ipg.StrongIds;

/// <summary>
/// Identifiant d'une anomalie cheptel/OCTAGRI : le numéro du cheptel et le code de l'anomalie.
/// </summary>
public readonly record struct AnoChepOctagriId(string NumCheptel, string CodeAnomalie)
{
	/// <inheritdoc />
	public override string ToString() => $"{NumCheptel}/{CodeAnomalie}";
}
