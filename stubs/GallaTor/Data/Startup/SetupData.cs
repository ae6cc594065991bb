// Tient lieu du framework GallaTor (non publié) : enregistrement des dépôts et des migrateurs trouvés dans les assemblys.
using System.Reflection;
using GallaTor.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GallaTor.Data.Startup;

/// <summary>
/// Enregistrements par analyse des assemblys.
/// </summary>
public static class SetupData
{
	/// <summary>
	/// Enregistre chaque classe de dépôt (nom en <c>Repository</c>) pour les interfaces <c>I…Repository</c> qu'elle implémente.
	/// </summary>
	public static IServiceCollection RegisterRepositories(this IServiceCollection services, ILoggerFactory loggerFactory, params string[] assemblyNameFilters)
	{
		var logger = loggerFactory.CreateLogger("RegisterRepositories");
		var types = Assembly.GetCallingAssembly().GetSameDirectoryAssemblies(assemblyNameFilters).SelectMany(a => a.GetTypes());
		foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract && t.Name.EndsWith("Repository", StringComparison.Ordinal)))
		{
			foreach (var contract in type.GetInterfaces().Where(i => i.Name.StartsWith('I') && i.Name.EndsWith("Repository", StringComparison.Ordinal)))
			{
				services.AddScoped(contract, type);
				logger.LogDebug("Repositories => '{Contract}' servi par '{Type}'.", contract.Name, type.FullName);
			}
		}
		return services;
	}

	/// <summary>
	/// Enregistre les migrateurs de bases de données (<see cref="BaseDBMigrator"/>).
	/// </summary>
	public static IServiceCollection RegisterDBMigration(this IServiceCollection services, ILoggerFactory loggerFactory, params string[] assemblyNameFilters)
	{
		var logger = loggerFactory.CreateLogger("RegisterDBMigration");
		foreach (var type in Assembly.GetCallingAssembly().GetSameDirectoryAssemblies(assemblyNameFilters)
			.SelectMany(a => a.DiscoverClasses<BaseDBMigrator>()).Where(t => !t.IsAbstract))
		{
			services.AddTransient(type);
			logger.LogInformation("DBMigration => Migrateur '{Migrator}' enregistré.", type.FullName);
		}
		return services;
	}
}
