using GallaTor.Domain.Authentication.DTOs;
using GallaTor.Net.Http;
using GallaTor.Net.Http.Authentication.Jwt;

namespace Lordaren.ApiCalls;

/// <summary>
/// Appels d'authentification.
/// </summary>
public sealed class AuthApiCalls
{
	/// <summary>
	/// Connexion : renvoie le jeton d'accès.
	/// </summary>
	public ApiRequest<LoginRequest, JwtToken> Login(LoginRequest request) => new(HttpMethod.Post, "auth/login", request);
}
