// Tient lieu du framework GallaTor (non publié) : description d'un client HTTP nommé de la configuration.
namespace GallaTor.Net.Http.Config;

/// <summary>
/// Un client HTTP nommé (section <c>HttpClients</c> de la configuration).
/// </summary>
public sealed class HttpClientInfo
{
	public string Name { get; set; } = string.Empty;
	public string BaseUri { get; set; } = string.Empty;
	public string GlobalPrefix { get; set; } = string.Empty;
	public string UserAgent { get; set; } = string.Empty;
}
