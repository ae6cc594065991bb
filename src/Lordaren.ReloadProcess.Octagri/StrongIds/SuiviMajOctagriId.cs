namespace Lordaren.ReloadProcess.Octagri.StrongIds;

/// <summary>
/// Identifiant du suivi de rechargement d'une table OCTAGRI : le nom de la table.
/// </summary>
public sealed record SuiviMajOctagriId(string Id)
{
	/// <inheritdoc />
	public override string ToString() => Id;
}
