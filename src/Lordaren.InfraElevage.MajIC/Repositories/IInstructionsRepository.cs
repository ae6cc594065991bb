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

	/// <summary>
	/// Enregistre la date, le nombre d'enregistrements et le temps d'exécution de la dernière exécution de l'instruction.
	/// </summary>
	Task UpdateMajAsync(Instruction instruction, CancellationToken cancellationToken = default);
}
