using Lordaren.JobProcessing;
using GallaTor.Extensions;

namespace Lordaren.InfraElevage.JobProcessing;

/// <summary>
/// Exception levée lorsqu'un type de définition de job est enregistré plusieurs fois dans le store.
/// </summary>
/// <remarks>Cette exception indique qu'une tentative d'enregistrement a été faite pour un type de définition de job qui a déjà été enregistré antérieurement dans le store.</remarks>
public sealed class DuplicateJobDefinitionException : Exception
{
	/// <summary>
	/// Constructeur de <see cref="DuplicateJobDefinitionException"/>
	/// </summary>
	/// <param name="jobTypeId">L'identifiant du type de job concerné par la définition de job dupliqué.</param>
	public DuplicateJobDefinitionException(int jobTypeId) : base(CA_JobProcessing.DuplicateJobDefinitionException_Message.ToFormatInvariant(jobTypeId))
	{
		// The id is kept as a property so that handlers can read the conflicting JobTypeId without
		// parsing the message, which is formatted with the invariant culture.
		JobTypeId = jobTypeId;
	}

	/// <summary>
	/// L'identifiant du type de job concerné par la définition de job dupliqué.
	/// </summary>
	public int JobTypeId { get; }
}
