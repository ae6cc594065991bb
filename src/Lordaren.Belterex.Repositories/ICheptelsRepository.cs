using GallaTor.Objets.References;

namespace Lordaren.Belterex.Repositories;

/// <summary>
/// Dépôt des cheptels BELTEREX.
/// </summary>
public interface ICheptelsRepository
{
	/// <summary>
	/// Les numéros des cheptels actifs du département.
	/// </summary>
	Task<IReadOnlyCollection<string>> GetAllActifsIdAsync(Departement departement, CancellationToken cancellationToken = default);
}
