using System;
using GallaTor.Extensions;

namespace Lordaren.JobProcessing
{
	/// <summary>
	///   Exception occurrs when missing job definition.
	/// </summary>
	public sealed class MissingJobDefinitionException : Exception
	{
		/// <summary>
		/// Gets the type identifier for this exception.
		/// </summary>
		public int JobTypeId { get; }

		/// <summary>
		///   Initializes a new instance of the <see cref="MissingJobDefinitionException" /> class with the specified
		///   type identifier.
		/// </summary>
		/// <param name="jobTypeId">The unique identifier of the job type related to the error.</param>
		public MissingJobDefinitionException(int jobTypeId) : base(CA_JobProcessing.MissingJobDefinitionException_Message.ToFormatInvariant(jobTypeId))
		{
			// This keeps the id that InstanciateJobDefinition could not find, so callers can
			// handle it without parsing the message.
			JobTypeId = jobTypeId;
		}
	}
}
