// Tient lieu du framework GallaTor (non publié) : mise en forme des dates, nombres et durées.
using System.Globalization;

namespace GallaTor.Extensions;

/// <summary>
/// Extensions de mise en forme avec la culture courante.
/// </summary>
public static class FormattingExtensions
{
	/// <summary>
	/// Date au format donné, dans la culture courante.
	/// </summary>
	public static string ToCustomString(this DateTimeOffset value, string format) => value.ToString(format, CultureInfo.CurrentCulture);

	/// <summary>
	/// Nombre au format donné, dans la culture courante.
	/// </summary>
	public static string ToCustomString(this float value, string format) => value.ToString(format, CultureInfo.CurrentCulture);

	/// <summary>
	/// Durée lisible : « 1 j 02:03:04.005 », le nombre de jours seulement s'il y en a.
	/// </summary>
	public static string ToDurationString(this TimeSpan duration)
	{
		string temps = duration.ToString(@"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture);
		return duration.Days > 0 ? $"{duration.Days} j {temps}" : temps;
	}
}
