// Tient lieu du framework GallaTor (non publié) : enregistrement des correspondances trouvées dans les assemblys.
using System.Reflection;
using GallaTor.Extensions;
using Mapster;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GallaTor.Mapping.Startup;

/// <summary>
/// Enregistrement de <see cref="IMapper"/>.
/// </summary>
public static class SetupMapper
{
	/// <summary>
	/// Enregistre <see cref="IMapper"/> avec les profils de correspondance (<see cref="IRegister"/>) des assemblys filtrés.
	/// </summary>
	public static IServiceCollection RegisterMapper(this IServiceCollection services, ILoggerFactory loggerFactory, params string[] assemblyNameFilters)
	{
		var logger = loggerFactory.CreateLogger("RegisterMapper");
		var assemblies = Assembly.GetCallingAssembly().GetSameDirectoryAssemblies(assemblyNameFilters).ToArray();
		var config = new TypeAdapterConfig();
		var profiles = config.Scan(assemblies);
		logger.LogInformation("Mapper => {Count} profils de correspondance enregistrés.", profiles.Count);
		services.AddSingleton<IMapper>(new MapsterMapper(config));
		return services;
	}
}
