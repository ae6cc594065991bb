// Tient lieu du framework GallaTor (non publié) : réponse d'un appel d'API.
namespace GallaTor.Net.Http;

/// <summary>
/// La réponse désérialisée d'un appel d'API.
/// </summary>
public sealed record ApiResponse<T>(T Data);
