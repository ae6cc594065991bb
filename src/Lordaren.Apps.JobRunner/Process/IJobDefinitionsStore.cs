using System;
using System.Collections.Generic;

namespace Lordaren.InfraElevage.JobProcessing;

/// <summary>
/// Interface d'un dépot de définitions de jobs
/// </summary>
public interface IJobDefinitionsStore
{
	/// <summary>
	/// Méthode d'enrregistrement d'une définition de job. 
	/// <para>La définition de job est identifiée par son type (JobTypeId).</para>
	/// </summary>
	/// <typeparam name="T">Le type de la classe qui implémente <see cref="BaseJobDefinition"/>.</typeparam>
	void RegisterJobDefinition<T>() where T : BaseJobDefinition;

	/// <summary>
	/// Méthode d'enrregistrement d'une définition de job. 
	/// <para>La définition de job est identifiée par son type (JobTypeId).</para>
	/// </summary>
	/// <param name="jobDefinitionType">Le type de la classe qui implémente <see cref="BaseJobDefinition"/>.</param>
	void RegisterJobDefinition(Type jobDefinitionType);

	/// <summary>
	/// Méthode qui instancie un définiton de job à partir de son type JobTypeId
	/// </summary>
	/// <param name="jobTypeId">Le type de job à instancier</param>
	/// <returns>La définition de job enregistrée</returns>
	/// <exception cref="MissingJobDefinitionException">Le type de job spécifié est introuvable dans les définitions de jobs enregistrées.</exception>
	BaseJobDefinition InstanciateJobDefinition(int jobTypeId);

	/// <summary>
	/// Méthode qui instancie toutes les définition de jobs enregistrées
	/// </summary>
	/// <returns>La liste des définitions de jobs enregistrées</returns>
	/// <exception cref="MissingJobDefinitionException">Le type de job spécifié est introuvable dans les définitions de jobs enregistrées.</exception>
	IEnumerable<BaseJobDefinition> InstanciateAllJobDefinition();
}
