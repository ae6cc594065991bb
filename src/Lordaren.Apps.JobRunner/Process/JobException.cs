namespace Lordaren.InfraElevage.JobProcessing;

/// <summary>
/// Représente une exception spécifique liée à l'exécution d'un job.
/// </summary>
/// <param name="message">Le message d'erreur de l'exception.</param>
/// <param name="inner">L'exception interne qui a causé cette exception, le cas échéant.</param>
public class JobException(string? message, Exception? inner) : Exception(message, inner)
{
	/// <summary>
	/// Initialise une nouvelle instance de la classe <see cref="JobException"/> avec un message d'erreur par défaut.
	/// </summary>
	public JobException() : this(null, null)
	{
	}

	/// <summary>
	/// Initialise une nouvelle instance de la classe <see cref="JobException"/> avec un message d'erreur spécifié.
	/// </summary>
	/// <param name="message">Le message d'erreur de l'exception.</param>
	public JobException(string? message) : this(message, null)
	{
	}
}
