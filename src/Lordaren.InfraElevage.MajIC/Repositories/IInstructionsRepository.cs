using Lordaren.InfraElevage.MajIC.DataModels;
using Lordaren.InfraElevage.MajIC.StrongIds;

namespace Lordaren.InfraElevage.MajIC.Repositories;

/// <summary>
/// Dépôt des instructions SQL MajIC.
/// </summary>
public interface IInstructionsRepository
{
	/// <summary>
	/// Les instructions de la table, par ordre.
	/// </summary>
	Task<IReadOnlyCollection<Instruction>> GetAllByTableAsync(TableId tableId, CancellationToken cancellationToken = default);
}
