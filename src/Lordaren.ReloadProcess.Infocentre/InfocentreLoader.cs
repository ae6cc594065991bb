using GallaTor.Domain.Authorization.StrongIds;
using Lordaren.InfraElevage.MajIC.StrongIds;
using Microsoft.Extensions.Logging;

namespace Lordaren.ReloadProcess.Infocentre;

/// <summary>
/// Rechargement de l'infocentre BELTEREX (MajIC) : exécute les instructions SQL des tables des éléments.
/// </summary>
public sealed class InfocentreLoader(IServiceProvider serviceProvider, ILogger? logger) : IDisposable
{
	/// <summary>
	/// Recharge les éléments du programme.
	/// </summary>
	public Task<BilanMajInfocentre> TraitementMajAsync(ProgrammeId programmeId, UserId userId, CancellationToken cancellationToken) =>
		throw new NotImplementedException();

	/// <summary>
	/// Recharge les éléments listés.
	/// </summary>
	public Task<BilanMajInfocentre> TraitementMajAsync(IEnumerable<ElementId> elements, UserId userId, CancellationToken cancellationToken) =>
		throw new NotImplementedException();

	/// <inheritdoc />
	public void Dispose()
	{
	}
}
