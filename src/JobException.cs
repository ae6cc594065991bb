using System;

namespace Lordaren.JobProcessing
{
	/// <summary>
	///   Exception levée lors de l'exécution d'un job.
	/// </summary>
	public class JobException : Exception
	{
		/// <summary>
		///   Instancie une nouvelle exception JobException.
		/// </summary>
		public JobException()
		{ }

		/// <summary>
		///   Instancie une nouvelle exception JobException avec la raison spécifiée.
		/// </summary>
		/// <param name="message">Message de l'erreur.</param>
		public JobException(string message) : base(message)
		{ }

		/// <summary>
		///   Instancie une nouvelle exception JobException avec la raison spécifiée et l'exception originale.
		/// </summary>
		/// <param name="message">Message de l'erreur.</param>
		/// <param name="inner">Exception d'origine.</param>
		public JobException(string message, Exception inner) : base(message, inner)
		{ }
	}
}
