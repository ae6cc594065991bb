// Tient lieu du framework GallaTor (non publié) : transforme une réponse problem+json en exception.
using System.Net.Http.Json;
using GallaTor.Net.Http.Exceptions;
using Microsoft.AspNetCore.Mvc;

namespace GallaTor.Net.Http;

/// <summary>
/// Gestionnaire HTTP qui lève une <see cref="ProblemDetailsException"/> quand l'API répond par un problème,
/// et une <see cref="HttpRequestException"/> pour tout autre échec.
/// </summary>
public sealed class ProblemDetailsHttpMessageHandler : DelegatingHandler
{
	/// <inheritdoc />
	protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
	{
		var response = await base.SendAsync(request, cancellationToken);
		if (response.IsSuccessStatusCode)
			return response;

		if (response.Content.Headers.ContentType?.MediaType == "application/problem+json")
		{
			var problem = await response.Content.ReadFromJsonAsync<ProblemDetails>(cancellationToken) ?? new ProblemDetails();
			problem.Status ??= (int)response.StatusCode;
			problem.Instance ??= request.RequestUri?.PathAndQuery;
			throw new ProblemDetailsException(problem);
		}

		response.EnsureSuccessStatusCode();
		return response;
	}
}
