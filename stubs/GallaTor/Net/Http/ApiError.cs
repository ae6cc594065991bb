// Tient lieu du framework GallaTor (non publié) : erreur d'un appel d'API.
using Microsoft.AspNetCore.Mvc;

namespace GallaTor.Net.Http;

/// <summary>
/// L'erreur d'un appel d'API : le problème décrit par l'API (ou par le client) et son message détaillé.
/// </summary>
public sealed record ApiError(ProblemDetails Problem, string DetailledMessage);
