// Tient lieu du framework GallaTor (non publié) : fabrique de loggers Serilog à configurations nommées.
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Events;
using Serilog.Extensions.Logging;

namespace GallaTor.Serilog;

/// <summary>
/// <see cref="ILoggerFactory"/> adossée à Serilog. Elle garde une configuration par défaut et des configurations nommées
/// qui la complètent (un fichier de log par job, par exemple) ; les loggers créés écrivent dans la configuration courante.
/// </summary>
public sealed class SerilogFactory : ILoggerFactory
{
	private const string DefaultName = "";

	private readonly Action<LoggerConfiguration> _defaultConfiguration;
	private readonly Dictionary<string, global::Serilog.Core.Logger> _loggers = [];
	private readonly object _lock = new();
	private string _current = DefaultName;

	/// <summary>
	/// Constructeur de <see cref="SerilogFactory"/>.
	/// </summary>
	/// <param name="defaultConfiguration">La configuration par défaut des loggers.</param>
	public SerilogFactory(Action<LoggerConfiguration> defaultConfiguration)
	{
		_defaultConfiguration = defaultConfiguration;
		_loggers[DefaultName] = Build(null);
	}

	/// <summary>
	/// Enregistre une configuration nommée : la configuration par défaut complétée par <paramref name="configure"/>.
	/// </summary>
	public void RegisterFromDefaultConfiguration(string name, Action<LoggerConfiguration> configure)
	{
		lock (_lock)
		{
			if (_loggers.Remove(name, out var previous))
				previous.Dispose();
			_loggers[name] = Build(configure);
		}
	}

	/// <summary>
	/// Les loggers créés ensuite écrivent dans la configuration nommée.
	/// </summary>
	public void SetCurrentConfigurationTo(string name)
	{
		lock (_lock)
		{
			if (!_loggers.ContainsKey(name))
				throw new InvalidOperationException($"La configuration de log '{name}' n'est pas enregistrée.");
			_current = name;
		}
	}

	/// <summary>
	/// Supprime une configuration nommée et ferme ses sorties ; si elle était courante, la configuration par défaut le redevient.
	/// </summary>
	public void UnregisterConfiguration(string name)
	{
		lock (_lock)
		{
			if (name == DefaultName || !_loggers.Remove(name, out var logger))
				return;
			if (_current == name)
				_current = DefaultName;
			logger.Dispose();
		}
	}

	/// <inheritdoc />
	public Microsoft.Extensions.Logging.ILogger CreateLogger(string categoryName)
	{
		lock (_lock)
		{
			return new SerilogLoggerProvider(_loggers[_current]).CreateLogger(categoryName);
		}
	}

	/// <inheritdoc />
	public void AddProvider(ILoggerProvider provider)
	{
	}

	/// <inheritdoc />
	public void Dispose()
	{
		lock (_lock)
		{
			foreach (var logger in _loggers.Values)
				logger.Dispose();
			_loggers.Clear();
		}
	}

	private global::Serilog.Core.Logger Build(Action<LoggerConfiguration>? configure)
	{
		var configuration = new LoggerConfiguration()
			.MinimumLevel.Verbose()
			.MinimumLevel.Override("Microsoft", LogEventLevel.Warning)
			.MinimumLevel.Override("Microsoft.Hosting.Lifetime", LogEventLevel.Information)
			.MinimumLevel.Override("System", LogEventLevel.Warning);
		_defaultConfiguration(configuration);
		configure?.Invoke(configuration);
		return configuration.CreateLogger();
	}
}
