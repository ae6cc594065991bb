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
}
