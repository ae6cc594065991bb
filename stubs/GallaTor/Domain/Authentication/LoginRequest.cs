// Tient lieu du framework GallaTor (non publié) : demande de connexion à une API.
namespace GallaTor.Domain.Authentication.DTOs;

/// <summary>
/// Demande de connexion d'une application au nom d'un utilisateur.
/// </summary>
public sealed record LoginRequest(string Application, string Login, string Password);
