using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using GallaTor.Extensions;

namespace Lordaren.JobProcessing.Startup
{
	public static class SetupJobDefinitions
	{
		/// <summary>
		///   Ajoute au sevice collection les classes IJobDefinition dans les assemblies de même Namespace et nom de fichier.
		/// </summary>
		/// <remarks>Les assemblies sont recherchées dans le dossier de l'assembly d'appel..</remarks>
		public static IServiceCollection RegisterJobDefinitions(this IServiceCollection services, ILoggerFactory loggerFactory, params string[] assemblyNameFilters)
		{
			ArgumentNullException.ThrowIfNull(services);
			ArgumentNullException.ThrowIfNull(loggerFactory);

			// With no filter given, "*.*" is used, so every assembly in the folder is scanned.
			if (assemblyNameFilters.Length == 0)
			{
				assemblyNameFilters = assemblyNameFilters.Append("*.*").ToArray();
			}

			ILogger logger = loggerFactory.CreateLogger("RegisterJobDefinitions");
			logger.LogInformation("JobDefinitions => Recherche des jobs dans les assembly nommés '{assemblyNameFilter}'", string.Join(",", assemblyNameFilters));

			// Assembly.GetCallingAssembly depends on the direct caller. Calling this method
			// through a wrapper in another assembly changes which folder is searched.
			var assemblies = Assembly.GetCallingAssembly().GetSameDirectoryAssemblies(assemblyNameFilters);
			logger.LogDebug("JobDefinitions => {Count} assembly trouvés", assemblies.Count());

			var defStore = new JobDefinitionStore();
			if (assemblies.Any())
			{
				defStore = RegisterJobDefinitions(assemblies, defStore, logger);
			}

			// When no definition is found, only a warning is logged; the empty store is still
			// registered.
			if (defStore.NombreDefinitionsJobs == 0)
			{
				logger.LogWarning("JobDefinitions => Aucune definition de jobs n'a été enregistrée dans l'injection de dépendance.");
			}
			else
			{
				logger.LogInformation("JobDefinitions => {Count} définitions de jobs ont été enregistrées dans l'injection de dépendances.", defStore.NombreDefinitionsJobs);
			}
			//  Comme BaseJobDefinition est une classe abstract il faut l'enregistrer manuellement.
			services.AddSingleton<IJobDefinitionsStore>(defStore);

			return services;
		}

		private static JobDefinitionStore RegisterJobDefinitions(IEnumerable<Assembly> assemblies, JobDefinitionStore store, ILogger logger)
		{
			foreach (var ass in assemblies)
			{
				var count = 0;
				logger.LogDebug("JobDefinitions => Recherche de définitions de jobs dans l'assembly '{assName}'.", ass.GetCompactName());

				var iJobDefinitionClasses = ass.DiscoverClasses<IJobDefinition>();
				foreach (var tmp in iJobDefinitionClasses)
				{
					// Abstract classes are skipped because Activator cannot instantiate them.
					if (!tmp.IsAbstract)
					{
						// A duplicate job type id in any assembly throws
						// DuplicateJobDefinitionException out of RegisterJobDefinitions, so the
						// store is never added to the services. An IJobDefinition that does not
						// derive from BaseJobDefinition fails the cast inside this call.
						store.RegisterJobDefinition(tmp);
						logger.LogTrace("JobDefinitions => Registred '{jobDefinition}' in assembly '{assName}' (Namespace : {namespace})", tmp.Name, ass.GetCompactName(), tmp.Namespace);
						count++;
					}
				}

				if (count == 0)
				{
					logger.LogDebug("JobDefinitions => Aucune définition de job n'a été trouvée dans l'assembly '{assName}'.", ass.GetCompactName());
				}
				else
				{
					logger.LogDebug("JobDefinitions => {count} définitions de job ont été chargées depuis l'assembly '{assName}'.", count, ass.GetCompactName());
				}
			}
			return store;
		}
	}
}
