using Lordaren.InfraElevage.MajIC.DataModels;
using Lordaren.InfraElevage.MajIC.StrongIds;

namespace Lordaren.InfraElevage.MajIC.Repositories;

/// <summary>
/// Dépôt des éléments MajIC.
/// </summary>
public interface IElementsRepository
{
	/// <summary>
	/// L'élément, <see langword="null"/> s'il n'existe pas.
	/// </summary>
	Task<Element?> GetByIdAsync(ElementId id, CancellationToken cancellationToken = default);
}
