using Lordaren.JobProcessing;
using GallaTor.Extensions;

namespace Lordaren.InfraElevage.JobProcessing;

/// <summary>
/// Exception levée lorsqu'un définition de job est introuvable.
/// </summary>
public sealed class MissingJobDefinitionException : Exception
{
	/// <summary>
	/// Constructeur de <see cref="MissingJobDefinitionException"/> ..
	/// </summary>
	/// <param name="jobTypeId">l'identifiant du définition de job concerné.</param>
	public MissingJobDefinitionException(int jobTypeId) : base(CA_JobProcessing.MissingJobDefinitionException_Message.ToFormatInvariant(jobTypeId))
	{
		// Raised by InstanciateJobDefinition for an unregistered id; JobTypeId lets callers report
		// which id was requested.
		JobTypeId = jobTypeId;
	}

	/// <summary>
	/// l'identifiant du définition de job concerné.
	/// </summary>
	public int JobTypeId { get; }
}
