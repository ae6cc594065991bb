// Tient lieu du framework GallaTor (non publié) : filtre Serilog par type de source.
using Serilog;
using Serilog.Configuration;
using Serilog.Filters;

namespace GallaTor.Logging.Serilog;

/// <summary>
/// Extensions des filtres Serilog.
/// </summary>
public static class LoggerFilterExtensions
{
	/// <summary>
	/// Exclut les évènements dont la source (SourceContext) est le type <typeparamref name="T"/>.
	/// </summary>
	public static LoggerConfiguration ExcludeLoggerOfType<T>(this LoggerFilterConfiguration filter) =>
		filter.ByExcluding(Matching.FromSource<T>());
}
