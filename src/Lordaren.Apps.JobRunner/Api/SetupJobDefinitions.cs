using Lordaren.InfraElevage.JobProcessing;
using GallaTor.Extensions;
using GallaTor.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Reflection;

namespace Lordaren.InfraElevage.JobProcessing.Startup;

/// <summary>
/// Méthodes d'extension pour enregistrer les définitions de jobs dans les assemblys fournis
/// </summary>
public static class SetupJobDefinitions
{
	/// <summary>
	/// Enregistrement de toutes les définitions de jobs trouvées dans les assemblys fournis
	/// </summary>
	/// <param name="services">Collection de services d'injection de dépendances.</param>
	/// <param name="loggerFactory">Log utilisé pour les traces indiquant les jobs trouvés</param>
	/// <param name="assemblyNameFilters">Option pour filtrer les assemblys à rechercher par leur nom avec éventuellement le jocker <c>"*"</c>.</param>
	/// <returns></returns>
	public static IServiceCollection RegisterJobDefinitions(this IServiceCollection services, ILoggerFactory loggerFactory, params string[] assemblyNameFilters)
	{
		// Null services or factory fail here, before any assembly is scanned or anything is
		// logged.
		ArgumentNullException.ThrowIfNull(services);
		ArgumentNullException.ThrowIfNull(loggerFactory);

		// With no filter given, "*.*" is used so that every assembly in the caller's directory is
		// scanned.
		if (assemblyNameFilters.Length == 0)
		{
			assemblyNameFilters = [.. assemblyNameFilters, "*.*"];
		}

		ILogger logger = loggerFactory.CreateLogger("RegisterJobDefinitions");
		logger.LogInformation("JobDefinitions => Recherche des jobs dans les assembly nommés '{AssemblyNameFilter}'", string.Join(",", assemblyNameFilters));
		// GetCallingAssembly returns the assembly that called this public method, so this call
		// must stay here. Moved into a helper, it would resolve to this assembly and change the
		// directory searched.
		IEnumerable<Assembly> assemblies = Assembly.GetCallingAssembly().GetSameDirectoryAssemblies(assemblyNameFilters);
		logger.LogDebug("JobDefinitions => {Count} assembly trouvés", assemblies.Count());

		// An empty store is still registered when nothing is found, so resolving
		// IJobDefinitionsStore never fails for lack of a registration.
		JobDefinitionStore store = new();
		if (assemblies.Any())
			store = RegisterJobDefinitions(assemblies, store, logger);

		if (store.NombreDefinitionsJobs == 0)
			logger.LogWarning("JobDefinitions => Aucune definition de jobs n'a été enregistrée dans l'injection de dépendance.");
		else
			logger.LogInformation("JobDefinitions => {Count} définitions de jobs ont été enregistrées dans l'injection de dépendances.", store.NombreDefinitionsJobs);

		// The store is added as a singleton under the interface only; the concrete
		// JobDefinitionStore is not resolvable.
		services.AddSingleton((IJobDefinitionsStore)store);
		return services;
	}

	/// <summary>
	/// Méthode interne pour enregistrer les définitions de jobs trouvées dans les assemblys fournis
	/// </summary>
	/// <param name="assemblies">Liste des assemblys à rechercher</param>
	/// <param name="store">Dépot de définitions de jobs</param>
	/// <param name="logger">Log pour indiquer les définitions de jobs enregistrées</param>
	/// <returns>Le dépot de définitions des jobs</returns>
	private static JobDefinitionStore RegisterJobDefinitions(IEnumerable<Assembly> assemblies, JobDefinitionStore store, ILogger logger)
	{
		// All assemblies fill one store, so the same JobType id declared in two assemblies throws
		// DuplicateJobDefinitionException and stops startup.
		foreach (Assembly assembly in assemblies)
		{
			// Counts only the definitions registered from the current assembly.
			int i = 0;
			string assemblyName = assembly.GetCompactName();
			logger.LogDebug("JobDefinitions => Recherche de définitions de jobs dans l'assembly '{AssName}'.", assemblyName);

			IEnumerable<Type> jobDefinitionTypes = assembly.DiscoverClasses<IJobDefinition>();
			foreach (Type jobDefinitionType in jobDefinitionTypes)
			{
				// Abstract types are skipped because registration instantiates each type. Every
				// concrete type found must derive from BaseJobDefinition and have a public
				// parameterless constructor, or registration throws.
				if (!jobDefinitionType.IsAbstract)
				{
					store.RegisterJobDefinition(jobDefinitionType);

					logger.LogTrace("JobDefinitions => Registred '{JobDefinition}' in assembly '{AssName}' (Namespace : {Namespace})", jobDefinitionType.Name, assemblyName, jobDefinitionType.Namespace);
					i++;
				}
			}

			if (i == 0)
			{
				logger.LogDebug("JobDefinitions => Aucune définition de job n'a été trouvée dans l'assembly '{AssName}'.", assemblyName);
			}
			else
			{
				logger.LogDebug("JobDefinitions => {Count} définitions de job ont été chargées depuis l'assembly '{AssName}'.", i, assemblyName);
			}
		}

		return store;
	}
}
