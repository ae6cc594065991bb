using Lordaren.ReloadProcess.Octagri.Entities;
using Lordaren.ReloadProcess.Octagri.StrongIds;

namespace Lordaren.ReloadProcess.Octagri.Repositories;

/// <summary>
/// Dépôt du suivi des rechargements OCTAGRI.
/// </summary>
public interface ISuiviMajOctagriRepository
{
	/// <summary>
	/// Le suivi de la table, <see langword="null"/> si elle n'a jamais été rechargée.
	/// </summary>
	Task<SuiviMajOctagri?> GetByIdAsync(SuiviMajOctagriId id, CancellationToken cancellationToken = default);

	/// <summary>
	/// La date de dernière modification OCTAGRI la plus récente des enregistrements de la table dans ELEVAGE.
	/// </summary>
	Task<DateTime?> GetMaxDateLastModifAsync(SuiviMajOctagriId id, CancellationToken cancellationToken = default);

	/// <summary>
	/// La commande SQL qui enregistre le suivi, les dates au format de la base.
	/// </summary>
	string GetSqlCommand(SuiviMajOctagri suivi, string dateFormat);
}
