// Tient lieu du framework GallaTor (non publié) : client d'API authentifié par un jeton JWT.
using System.Net.Http.Headers;
using System.Net.Http.Json;
using GallaTor.Net.Http.Exceptions;
using Microsoft.AspNetCore.Mvc;

namespace GallaTor.Net.Http.Authentication.Jwt;

/// <summary>
/// Client d'API : se connecte, garde le jeton d'accès et l'envoie avec chaque appel, par le client HTTP nommé
/// <see cref="HttpClientName"/>. Une réponse en erreur lève une <see cref="ProblemDetailsException"/> ou une
/// <see cref="HttpRequestException"/>.
/// </summary>
public sealed class JwtApiClient(IHttpClientFactory httpClientFactory)
{
	private string? _token;

	/// <summary>
	/// Le nom du client HTTP à utiliser.
	/// </summary>
	public string HttpClientName { get; set; } = string.Empty;

	/// <summary>
	/// Se connecte et garde le jeton d'accès ; en cas d'échec, <paramref name="onError"/> reçoit l'erreur.
	/// </summary>
	/// <returns><see langword="true"/> si la connexion a réussi.</returns>
	public async Task<bool> LogInAsync<TBody>(ApiRequest<TBody, JwtToken> request, Action<ApiError> onError)
	{
		try
		{
			_token = null;
			_token = (await RequestSingleAsync(request)).Data.Token;
			return true;
		}
		catch (ProblemDetailsException ex)
		{
			onError(new ApiError(ex.Details, ex.ToDetailledMessage()));
		}
		catch (HttpRequestException ex)
		{
			onError(new ApiError(new ProblemDetails { Status = (int?)ex.StatusCode, Instance = request.Route, Title = ex.Message }, ex.InnerException?.Message ?? ex.Message));
		}
		return false;
	}

	/// <summary>
	/// Appel dont la réponse est un objet.
	/// </summary>
	public async Task<ApiResponse<TResponse>> RequestSingleAsync<TResponse>(ApiRequest<TResponse> request) =>
		new((await SendAsync<TResponse>(request.Method, request.Route, request.Content))!);

	/// <summary>
	/// Appel avec corps dont la réponse est un objet.
	/// </summary>
	public Task<ApiResponse<TResponse>> RequestSingleAsync<TBody, TResponse>(ApiRequest<TBody, TResponse> request) =>
		RequestSingleAsync<TResponse>(request);

	/// <summary>
	/// Appel dont la réponse est une liste.
	/// </summary>
	public async Task<ApiResponse<List<TResponse>>> RequestManyAsync<TResponse>(ApiRequest<TResponse> request) =>
		new(await SendAsync<List<TResponse>>(request.Method, request.Route, request.Content) ?? []);

	private async Task<T?> SendAsync<T>(HttpMethod method, string route, object? body)
	{
		using var message = new HttpRequestMessage(method, route);
		if (body is not null)
			message.Content = JsonContent.Create(body, body.GetType());
		if (_token is not null)
			message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);

		using var client = httpClientFactory.CreateClient(HttpClientName);
		using var response = await client.SendAsync(message);
		response.EnsureSuccessStatusCode();
		return response.Content.Headers.ContentLength == 0 ? default : await response.Content.ReadFromJsonAsync<T>();
	}
}
