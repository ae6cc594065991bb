using System;
using System.Collections.Generic;
using Lordaren.InfraElevage.JobProcessing;

namespace Lordaren.JobProcessing
{
	/// <summary>
	///   Classe repertoire des jobs et leur instanciation
	/// </summary>
	/// <remarks>Le store ne fait que instancier les jobs. La création d'un repertoire de job ne peut être externe.</remarks>
	public sealed class JobDefinitionStore : IJobDefinitionsStore
	{
		/// <summary>
		/// Keyed by the JobType id. Types are stored rather than instances, so every lookup creates
		/// a fresh definition.
		/// </summary>
		private readonly Dictionary<int, Type> _jobDefinitionTypes;

		public JobDefinitionStore()
		{
			_jobDefinitionTypes = new Dictionary<int, Type>();
		}


		/// <summary>
		///   Reourne le nombre de définition de job chargées.
		/// </summary>
		public int NombreDefinitionsJobs => _jobDefinitionTypes.Count;

		/// <summary>
		///   Ajoute un type de job possible.
		/// </summary>
		public void RegisterJobDefinition<T>() where T : BaseJobDefinition
		{
			RegisterJobDefinition(typeof(T));
		}

		public void RegisterJobDefinition(Type jobDefinitionType)
		{
			ArgumentNullException.ThrowIfNull(jobDefinitionType);

			// The instance is built only to read its JobType id. The type needs a public
			// parameterless constructor and must derive from BaseJobDefinition, or this line
			// throws.
			var tmp = (BaseJobDefinition)Activator.CreateInstance(jobDefinitionType)!;
			RegisterJobType(tmp);
		}

		/// <summary>
		///   Instancie un job à partir de son code.
		/// </summary>
		/// <param name="jobTypeId">Code du job à instancier.</param>
		/// <returns>Le job instancié.</returns>
		public BaseJobDefinition InstanciateJobDefinition(int jobTypeId)
		{
			if (!_jobDefinitionTypes.TryGetValue(jobTypeId, out var jobDefinitionType))
			{
				throw new MissingJobDefinitionException(jobTypeId);
			}
			var jobDefinition = (BaseJobDefinition)Activator.CreateInstance(jobDefinitionType)!;

			return jobDefinition;
		}


		/// <summary>
		///   Retourne l'ensemble des instances de toutes les classes de JobDefinition trouvées dans les assemblies.
		/// </summary>
		/// <returns>Collection de BaseJobDefinition.</returns>
		public IEnumerable<BaseJobDefinition> InstanciateAllJobDefinition()
		{
			var result = new List<BaseJobDefinition>();
			// Each call builds new instances, in the dictionary's enumeration order.
			foreach (var jobDefinitionType in _jobDefinitionTypes.Values)
			{
				var jobDefinition = (BaseJobDefinition)Activator.CreateInstance(jobDefinitionType)!;
				result.Add(jobDefinition);
			}

			return result;
		}

		private void RegisterJobType(BaseJobDefinition jobDefinition)
		{
			var jobTypeId = jobDefinition.JobType.Id.JtId;
			// A duplicate id throws before any write, so the first registered type keeps the id.
			if (_jobDefinitionTypes.ContainsKey(jobTypeId))
			{
				throw new DuplicateJobDefinitionException(jobTypeId);
			}

			_jobDefinitionTypes[jobTypeId] = jobDefinition.GetType();
		}
	}
}
