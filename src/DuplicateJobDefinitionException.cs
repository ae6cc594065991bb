using System;
using GallaTor.Extensions;

namespace Lordaren.JobProcessing
{
	/// <summary>
	///   The exception that is thrown when a duplicated job definition was found.
	/// </summary>
	public sealed class DuplicateJobDefinitionException : Exception
	{

		/// <summary>
		///   Le code du type de job en doublon.
		/// </summary>
		public int JobTypeId { get; }

		/// <summary>
		///   Initializes a new instance with the identifier of the duplicated job type.
		/// </summary>
		public DuplicateJobDefinitionException(int jobTypeId) : base(CA_JobProcessing.DuplicateJobDefinitionException_Message.ToFormatInvariant(jobTypeId))
		{
			// The id is kept as a property so callers can read which job type clashed without
			// parsing the formatted message.
			JobTypeId = jobTypeId;
		}
	}
}
