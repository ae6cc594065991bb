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

	/// <summary>
	/// Les éléments du programme, dans leur ordre d'exécution.
	/// </summary>
	Task<IReadOnlyCollection<Element>> GetAllByProgrammeAsync(ProgrammeId programmeId, CancellationToken cancellationToken = default);

	/// <summary>
	/// Enregistre la date, le nombre d'enregistrements et le temps d'exécution du dernier rechargement de l'élément.
	/// </summary>
	Task UpdateMajAsync(Element element, CancellationToken cancellationToken = default);
}
