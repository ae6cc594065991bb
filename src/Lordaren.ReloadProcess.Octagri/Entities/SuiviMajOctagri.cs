using Lordaren.ReloadProcess.Octagri.StrongIds;

namespace Lordaren.ReloadProcess.Octagri.Entities;

/// <summary>
/// Suivi du dernier rechargement d'une table OCTAGRI (table <c>octagri.SUIVI_MAJ</c>).
/// </summary>
public sealed class SuiviMajOctagri
{
	public SuiviMajOctagriId Id { get; set; } = null!;
	public DateTime DtMaj { get; set; }
	public ModeRechargementOctagri ModeRechargement { get; set; }
	public int NbEnr { get; set; }

	/// <summary>
	/// Le suivi d'un rechargement qui vient de se faire.
	/// </summary>
	public static SuiviMajOctagri Create(SuiviMajOctagriId id, ModeRechargementOctagri modeRechargement, int nbEnr) =>
		new() { Id = id, DtMaj = DateTime.Now, ModeRechargement = modeRechargement, NbEnr = nbEnr };
}
