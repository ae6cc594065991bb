// Tient lieu du framework GallaTor (non publié) : exception portant une réponse problem+json.
using System.Text;
using Microsoft.AspNetCore.Mvc;

namespace GallaTor.Net.Http.Exceptions;

/// <summary>
/// Levée quand une API répond par un problème (RFC 9457, <c>application/problem+json</c>).
/// </summary>
public sealed class ProblemDetailsException(ProblemDetails details) : Exception(details.Title)
{
	/// <summary>
	/// Le problème renvoyé par l'API.
	/// </summary>
	public ProblemDetails Details { get; } = details;

	/// <summary>
	/// Le détail du problème et ses informations complémentaires, une par ligne.
	/// </summary>
	public string ToDetailledMessage()
	{
		var sb = new StringBuilder(Details.Detail);
		foreach (var (key, value) in Details.Extensions)
			sb.Append('\n').Append(key).Append(" : ").Append(value);
		return sb.ToString();
	}
}
