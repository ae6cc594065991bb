// Tient lieu du framework GallaTor (non publié) : jeton renvoyé par la connexion à une API.
namespace GallaTor.Net.Http.Authentication.Jwt;

/// <summary>
/// Le jeton d'accès (bearer) renvoyé par une connexion réussie.
/// </summary>
public sealed record JwtToken(string Token);
