using Lordaren.InfraElevage.MajIC.DataModels;
using Lordaren.InfraElevage.MajIC.StrongIds;

namespace Lordaren.InfraElevage.MajIC.Repositories;

/// <summary>
/// Dépôt des tables MajIC.
/// </summary>
public interface ITablesRepository
{
	/// <summary>
	/// Les tables de l'élément.
	/// </summary>
	Task<IReadOnlyCollection<Table>> GetAllByElementAsync(ElementId elementId, CancellationToken cancellationToken = default);

	/// <summary>
	/// Enregistre la date, le nombre d'enregistrements et le temps d'exécution du dernier rechargement de la table.
	/// </summary>
	Task UpdateMajAsync(Table table, CancellationToken cancellationToken = default);
}
