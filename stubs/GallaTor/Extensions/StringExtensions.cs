// Tient lieu du framework GallaTor (non publié) : extensions de chaînes appelées par le JobRunner.
using System.Globalization;
using System.Text.RegularExpressions;

namespace GallaTor.Extensions;

/// <summary>
/// Extensions de <see cref="string"/>.
/// </summary>
public static partial class StringExtensions
{
	/// <summary>
	/// Formate la chaîne avec la culture invariante.
	/// </summary>
	public static string ToFormatInvariant(this string format, params object?[] args) => string.Format(CultureInfo.InvariantCulture, format, args);

	/// <summary>
	/// Formate la chaîne avec la culture courante.
	/// </summary>
	public static string ToFormat(this string format, params object?[] args) => string.Format(CultureInfo.CurrentCulture, format, args);

	/// <summary>
	/// Ramène une chaîne sur plusieurs lignes (requête SQL) à une seule ligne, les blancs successifs réduits à un espace.
	/// </summary>
	public static string Flatten(this string text) => Blancs().Replace(text, " ").Trim();

	[GeneratedRegex(@"\s+")]
	private static partial Regex Blancs();
}
