// Tient lieu du framework GallaTor (non publié) : classe de base des objets qui tracent des messages.
using Microsoft.Extensions.Logging;

namespace GallaTor.Logging;

/// <summary>
/// Classe de base d'un objet qui écrit ses messages dans un <see cref="ILogger"/> optionnel.
/// </summary>
public abstract class BaseMessageLogging
{
	/// <summary>
	/// Constructeur sans logger : à renseigner par <see cref="SetLogger"/>.
	/// </summary>
	protected BaseMessageLogging()
	{
	}

	/// <summary>
	/// Constructeur avec le logger à utiliser.
	/// </summary>
	protected BaseMessageLogging(ILogger? logger)
	{
		Logger = logger;
	}

	/// <summary>
	/// Le logger utilisé, <see langword="null"/> si aucun.
	/// </summary>
	public ILogger? Logger { get; private set; }

	/// <summary>
	/// Change le logger utilisé.
	/// </summary>
	public void SetLogger(ILogger? logger) => Logger = logger;

	/// <summary>Trace un message de débogage.</summary>
	public void LogDebug(string message) => Logger?.LogDebug("{Message}", message);

	/// <summary>Trace un message d'information.</summary>
	public void LogInformation(string message) => Logger?.LogInformation("{Message}", message);

	/// <summary>Trace un avertissement.</summary>
	public void LogWarning(string message) => Logger?.LogWarning("{Message}", message);

	/// <summary>Trace une erreur.</summary>
	public void LogError(string message) => Logger?.LogError("{Message}", message);
}
