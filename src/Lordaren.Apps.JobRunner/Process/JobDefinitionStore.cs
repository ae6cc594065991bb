using Lordaren.JobProcessing;
using GallaTor.Extensions;

namespace Lordaren.InfraElevage.JobProcessing;

/// <summary>
/// Représente un dépôt de définitions de jobs 
/// </summary>
/// <remarks>Utilisez cette classe pour enregistrer et récupérer des définitions de jobs identifiées par un identifiant unique de type de job.</remarks>
public sealed class JobDefinitionStore : IJobDefinitionsStore
{
	/// <summary>
	/// Dictionnaire des types définitions de job enregistrés, indexés par leur identifiant de type de job.
	/// </summary>
	private readonly Dictionary<int, Type> _jobDefinitionTypes;

	/// <summary>
	/// Constructeur de <see cref="JobDefinitionStore"/>.
	/// </summary>
	public JobDefinitionStore()
	{
		// Types are stored rather than instances, so every Instanciate call returns a new object.
		_jobDefinitionTypes = [];
	}

	/// <summary>
	/// Nombre de définitions de jobs enregistrées dans le dépôt.
	/// </summary>
	public int NombreDefinitionsJobs => _jobDefinitionTypes.Count;

	/// <inheritdoc />
	public void RegisterJobDefinition<T>() where T : BaseJobDefinition
	{
		RegisterJobDefinition(typeof(T));
	}

	/// <inheritdoc />
	public void RegisterJobDefinition(Type jobDefinitionType)
	{
		ArgumentNullException.ThrowIfNull(jobDefinitionType);

		// An instance is created once only to read its JobType, so constructor side effects also
		// run at registration.
		BaseJobDefinition jobDefinition = CreateInstance(jobDefinitionType);
		RegisterJobType(jobDefinition);
	}

	/// <inheritdoc />
	public BaseJobDefinition InstanciateJobDefinition(int jobTypeId)
	{
		// An unknown id throws instead of returning null.
		if (_jobDefinitionTypes.TryGetValue(jobTypeId, out Type? jobDefinitionType) == false)
		{
			throw new MissingJobDefinitionException(jobTypeId);
		}

		return CreateInstance(jobDefinitionType);
	}

	/// <inheritdoc />
	public IEnumerable<BaseJobDefinition> InstanciateAllJobDefinition()
	{
		List<BaseJobDefinition> jobDefinitions = [];

		// Dictionary enumeration order is unspecified, so callers must not rely on the order of
		// the returned list.
		foreach (Type jobDefinitionType in _jobDefinitionTypes.Values)
		{
			BaseJobDefinition jobDefinition = CreateInstance(jobDefinitionType);
			jobDefinitions.Add(jobDefinition);
		}

		return jobDefinitions;
	}

	/// <summary>
	/// Crée une instance d'un type spécifié en utilisant son constructeur par défaut.
	/// </summary>
	private static BaseJobDefinition CreateInstance(Type type)
	{
		ArgumentNullException.ThrowIfNull(type);

		// Activator.CreateInstance throws when the type has no public parameterless constructor.
		// The cast below throws if the type is not a BaseJobDefinition.
		object? instance = Activator.CreateInstance(type);
		string typeName = type.FullName ?? "UnknownType";

		if (instance != null)
		{
			return (BaseJobDefinition)instance;
		}

		throw new InvalidOperationException(CA_JobProcessing.JobDefinitionStore_CreateInstance_Failed.ToFormatInvariant(typeName));
	}

	/// <summary>
	/// Enregistre un type de définition de job à partir de son schéma.
	/// </summary>
	/// <param name="jobDefinition">La définition de job à enregistrer.</param>
	/// <exception cref="DuplicateJobDefinitionException"></exception>
	private void RegisterJobType(BaseJobDefinition jobDefinition)
	{
		int jobTypeId = jobDefinition.JobType.Id.JtId;
		// A duplicate id throws instead of overwriting, so the first registered type is kept.
		if (_jobDefinitionTypes.ContainsKey(jobTypeId))
		{
			throw new DuplicateJobDefinitionException(jobTypeId);
		}

		_jobDefinitionTypes[jobTypeId] = jobDefinition.GetType();
	}
}
