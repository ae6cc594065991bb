// Tient lieu du framework GallaTor (non publié) : appel d'API typé par sa réponse.
namespace GallaTor.Net.Http;

/// <summary>
/// Un appel d'API : la méthode HTTP, la route et le type de la réponse.
/// </summary>
public record ApiRequest<TResponse>(HttpMethod Method, string Route)
{
	/// <summary>
	/// Le corps JSON de l'appel, <see langword="null"/> si aucun.
	/// </summary>
	public virtual object? Content => null;
}
