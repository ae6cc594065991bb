// Tient lieu du framework GallaTor (non publié) : appel d'API avec un corps.
namespace GallaTor.Net.Http;

/// <summary>
/// Un appel d'API avec un corps JSON.
/// </summary>
public sealed record ApiRequest<TBody, TResponse>(HttpMethod Method, string Route, TBody Body) : ApiRequest<TResponse>(Method, Route)
{
	/// <inheritdoc />
	public override object? Content => Body;
}
