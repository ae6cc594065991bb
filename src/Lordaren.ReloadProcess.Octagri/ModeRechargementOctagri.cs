namespace Lordaren.ReloadProcess.Octagri;

/// <summary>
/// Mode de rechargement des tables OCTAGRI.
/// </summary>
public enum ModeRechargementOctagri
{
	/// <summary>
	/// Zero is the default value; every entry point of the loader refuses it before doing any work.
	/// </summary>
	NonDefini = 0,

	/// <summary>Seuls les enregistrements modifiés depuis le dernier rechargement de la table.</summary>
	Differential = 1,

	/// <summary>La table est vidée puis rechargée entièrement.</summary>
	ReloadTotal = 2,
}
