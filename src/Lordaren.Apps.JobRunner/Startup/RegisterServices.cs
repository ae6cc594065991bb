using GallaTor.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using GallaTor.Data.Startup;
using GallaTor.Net.Http;
using GallaTor.Net.Http.Config;
using GallaTor.Net.Http.Authentication.Jwt;
using Lordaren.ApiCalls;
using Lordaren.InfraElevage.JobProcessing.Startup;
using GallaTor.Mapping.Startup;

namespace Lordaren.Apps.JobRunner.Startup;

public static class RegisterServices
{
    /// <summary>
    /// Runs on the builder, before the host exists. ConfigureJobRunner registers the databases
    /// afterwards, on the built host.
    /// </summary>
    public static void RegisterServicesForJobRunner(this LoggedHostApplicationBuilder builder)
    {
        ArgumentNullException.ThrowIfNull(builder);

        // Récupération des services
        var loggerFactory = builder.LoggerFactory;
        var logger = loggerFactory.CreateLogger("RegisterServicesForJobRunner");

        var environment = builder.ApplicationBuilder.Environment;
        var configuration = builder.ApplicationBuilder.Configuration;
        var services = builder.ApplicationBuilder.Services;

        logger.LogInformation("Begin registering 'JobRunner' services");

        // Ajout des repositories
        logger.LogInformation("JobRunner Services : Adding Repositories");
        // Repositories, mapper profiles, migrations and job definitions are discovered by scanning
        // assemblies that match the file patterns. Migrations and job definitions are only looked
        // for in Lordaren.*.dll.
        services.RegisterRepositories(loggerFactory, "GallaTor.*.dll", "Lordaren.*.dll");

        // Ajout des MessageHandlers pour la gestion des appels HTTP
        logger.LogInformation("JobRunner Services : Add HTTP Message Handlers");
        // Registered as transient because the HTTP client factory needs a new handler instance for
        // each pipeline it builds.
        services.AddTransient<ProblemDetailsHttpMessageHandler>();

        // Ajout des HTTPClient issues de l'AppSetting
        logger.LogInformation("JobRunner Services : Add list of HttpClient");
        var httpClientsSection = configuration.GetSection("HttpClients");
        var httpClients = httpClientsSection.Get<List<HttpClientInfo>>();
        // One named client is added per entry in the "HttpClients" section. The name is what
        // callers pass to IHttpClientFactory.
        foreach (var httpClient in httpClients)
        {
            services.AddHttpClient(httpClient.Name)
                .AddHttpMessageHandler<ProblemDetailsHttpMessageHandler>()
                .ConfigureHttpClient((services, client) =>
                    {
                        var uri = new Uri(httpClient.BaseUri);
                        // GlobalPrefix is resolved against BaseUri. A base ending in "/root/" with
                        // prefix "api/" gives "/root/api/", while a base ending in "/root" gives
                        // "/api/".
                        client.BaseAddress = new Uri(uri, httpClient.GlobalPrefix);
                        client.DefaultRequestHeaders.Add("User-Agent", httpClient.UserAgent);
                    });
        }

        // Ajout du client HTTP pour passer par l'API
        logger.LogInformation("JobRunner Services : Adding JwtApiClient");
        services.RegisterJwtApiClient();

        // Ajout du client des appels d'API de Lordaren
        logger.LogInformation("JobRunner Services : Adding LordarenApiCallBuilder");
        services.RegisterLordarenApiCalls();

        // Ajout des Profiles nécessaire à la mise en place de l'Automapper
        logger.LogInformation("JobRunner Services : Adding Mapper Profiles");
        services.RegisterMapper(loggerFactory, "GallaTor.*.dll", "Lordaren.*.dll");

        // Ajout des DBMigration pour la bonne migration des bases de données
        logger.LogInformation("JobRunner Services : Adding DBMigration elements");
        services.RegisterDBMigration(loggerFactory, "Lordaren.*.dll");

        // Ajout des définitions de tâches
        logger.LogInformation("JobRunner Services : Adding Job Definitions");
        services.RegisterJobDefinitions(loggerFactory, "Lordaren.*.dll");

        // Ajout du service principal
        logger.LogInformation("JobRunner Services : Adding hosted service");
        services.AddHostedService<Programme>();

        logger.LogInformation("Finished registering 'JobRunner' Services");
    }
}
