using Microsoft.Extensions.DependencyInjection;

namespace Lordaren.ApiCalls;

/// <summary>
/// Enregistrement du constructeur d'appels de l'API Lordaren.
/// </summary>
public static class SetupLordarenApiCalls
{
	/// <summary>
	/// Enregistre <see cref="LordarenApiCallBuilder"/>.
	/// </summary>
	public static IServiceCollection RegisterLordarenApiCalls(this IServiceCollection services) =>
		services.AddSingleton<LordarenApiCallBuilder>();
}
