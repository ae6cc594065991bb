// Tient lieu du framework GallaTor (non publié) : enregistrement du client d'API.
using Microsoft.Extensions.DependencyInjection;

namespace GallaTor.Net.Http.Authentication.Jwt;

/// <summary>
/// Enregistrement de <see cref="JwtApiClient"/>.
/// </summary>
public static class SetupJwtApiClient
{
	/// <summary>
	/// Enregistre un <see cref="JwtApiClient"/> unique, qui garde le jeton d'accès d'un appel à l'autre.
	/// </summary>
	public static IServiceCollection RegisterJwtApiClient(this IServiceCollection services) =>
		services.AddSingleton<JwtApiClient>();
}
