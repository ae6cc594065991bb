#pragma warning disable CS1591
#nullable enable

using System;
using System.Collections.Generic;

namespace Lordaren.InfraElevage.JobProcessing;

/// <summary>
/// Un magasin de définitions de job possibles disponibles dans l'application en cours.
/// </summary>
public interface IJobDefinitionsStore
{
	/// <summary>
	/// Le nombre de définitions de job enregistrées.
	/// </summary>
	public int NombreDefinitionsJobs { get; }

	/// <summary>
	/// Enregistre une nouvelle définition de job.
	/// </summary>
	/// <typeparam name="T">Le type de la définition de job.</typeparam>
	/// <exception cref="InvalidOperationException">Lancée si un type de traitement avec un identifiant identique est déjà enregistré.</exception>
	public void RegisterJobDefinition<T>() where T : BaseJobDefinition;

	/// <summary>
	/// Enregistre une nouvelle définition de job.
	/// </summary>
	/// <param name="jobDefinitionType">Le type de la définition de job.</param>
	/// <exception cref="InvalidOperationException">Lancée si un type de traitement avec un identifiant identique est déjà enregistré.</exception>
	public void RegisterJobDefinition(Type jobDefinitionType);

	/// <summary>
	/// Instancie une définition de job.
	/// </summary>
	/// <param name="jobTypeId">L'identifiant du type de job à instancier.</param>
	/// <returns>La définition du job correspondant à l'identifiant demandé.</returns>
	/// <exception cref="InvalidOperationException">Lancée si aucun type de traitement avec l'identifiant demandé est disponible.</exception>
	public BaseJobDefinition InstanciateJobDefinition(int jobTypeId);

	/// <summary>
	/// Instancie toutes les définition de job.
	/// </summary>
	/// <returns>Les définitions des jobs initialisés.</returns>
	public IEnumerable<BaseJobDefinition> InstanciateAllJobDefinition();
}
