// Tient lieu du framework GallaTor (non publié) : constructeur d'hôte .NET journalisé par Serilog dès son démarrage.
using System.IO.Abstractions;
using System.Reflection;
using GallaTor.Data;
using GallaTor.Extensions;
using GallaTor.Serilog;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Serilog;

namespace GallaTor.Hosting;

/// <summary>
/// Enveloppe de <see cref="HostApplicationBuilder"/> dont les logs, y compris ceux de la phase d'enregistrement
/// des services, passent par une <see cref="SerilogFactory"/>. Elle enregistre aussi ce que tout hôte GallaTor
/// fournit : les paramètres (<see cref="IApplicationSettings"/>), le magasin de bases de données et le système de fichiers.
/// </summary>
public sealed class LoggedHostApplicationBuilder
{
	/// <summary>
	/// Constructeur de <see cref="LoggedHostApplicationBuilder"/>.
	/// </summary>
	/// <param name="args">Les arguments de la ligne de commande.</param>
	/// <param name="configureLogger">La configuration Serilog par défaut.</param>
	public LoggedHostApplicationBuilder(string[] args, Action<LoggerConfiguration> configureLogger)
	{
		ApplicationBuilder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings
		{
			Args = args,
			ContentRootPath = AppContext.BaseDirectory,
		});
		LoggerFactory = new SerilogFactory(configureLogger);

		var services = ApplicationBuilder.Services;
		services.AddSingleton<ILoggerFactory>(LoggerFactory);
		services.AddSingleton<IDbStore, DbStore>();
		services.AddSingleton<IFileSystem, FileSystem>();
		RegisterSettings(services, ApplicationBuilder.Configuration);
	}

	/// <summary>
	/// Le constructeur d'hôte .NET.
	/// </summary>
	public HostApplicationBuilder ApplicationBuilder { get; }

	/// <summary>
	/// La fabrique de loggers de l'application.
	/// </summary>
	public SerilogFactory LoggerFactory { get; }

	/// <summary>
	/// Construit l'hôte.
	/// </summary>
	public IHost Build() => ApplicationBuilder.Build();

	private void RegisterSettings(IServiceCollection services, IConfiguration configuration)
	{
		var logger = LoggerFactory.CreateLogger("LoggedHostApplicationBuilder");
		var assemblies = (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetSameDirectoryAssemblies("GallaTor.*.dll", "Lordaren.*.dll");
		var configure = typeof(OptionsConfigurationServiceCollectionExtensions).GetMethod(
			nameof(OptionsConfigurationServiceCollectionExtensions.Configure), [typeof(IServiceCollection), typeof(IConfiguration)])!;
		foreach (var type in assemblies.SelectMany(a => a.DiscoverClasses<IApplicationSettings>()).Where(t => !t.IsAbstract))
		{
			configure.MakeGenericMethod(type).Invoke(null, [services, configuration.GetSection(type.Name)]);
			logger.LogInformation("Settings => '{Settings}' lié à la section '{Section}'.", type.FullName, type.Name);
		}
	}
}
