/*
 * Extension run on the built host that registers every database the job runner uses with the
 * shared IDbStore. It reads the DatabaseSettings and SystemSettings options from the host's
 * services, so it must be called after the host is built. Each registration pairs a database key
 * with a data-worker type and, for most databases, a checker type, along with a connection-string
 * wrapper that selects the provider. SQL Server is used everywhere except OCTAGRI, which uses
 * PostgreSQL, and MuseCaia, which uses Oracle. It returns the same host so the call can be
 * chained.
 */
using Lordaren.Elevage.Data;
using Lordaren.Core.Data;
using Lordaren.InfraElevage.Data;
using Lordaren.Belterex.Data;
using GallaTor.Data;
using Lordaren.Ede.Data;
using Lordaren.InterServices.Data;
using Lordaren.ReloadProcess.Octagri.Data;
using GallaTor.Data.SqlServer;
using GallaTor.Data.PostgreSql;
using GallaTor.Data.Oracle;
using Lordaren.ReloadProcess.Muse.Data;
using Lordaren.Core.Security;
using Lordaren.Legacy.V5.Data;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Lordaren.Apps.JobRunner.Startup;

public static class ConfigureServices
{
    public static IHost ConfigureJobRunner(this IHost app)
    {
        ArgumentNullException.ThrowIfNull(app);

        // Récupération des services
        var loggerFactory = app.Services.GetRequiredService<ILoggerFactory>();
        // The logger category is the method name, so these startup lines can be told apart from
        // the job logs.
        var logger = loggerFactory.CreateLogger("ConfigureJobRunner");

        logger.LogInformation("Begin JobRunner services configuration.");

        // Enregistrement des bases de données
        logger.LogInformation("Configuration : Setup databases");
        var iDatabaseSettings = app.Services.GetRequiredService<IOptions<DatabaseSettings>>();
        var databases = iDatabaseSettings.Value;

        var iSystemSettings = app.Services.GetRequiredService<IOptions<SystemSettings>>();
        // The worker options built from SystemSettings are passed only to the InfraElevage
        // registration.
        var workerOptions = new InfraElevageDBWorkerOptions(iSystemSettings.Value);

        // The store comes from the container, so these registrations are visible to every
        // component that later resolves the same IDbStore.
        var dbStore = app.Services.GetRequiredService<IDbStore>();

        // Each registration pairs a database key with a connection string taken from the matching
        // DatabaseSettings property.
        dbStore.RegisterDB<InfraElevageDapperDataWorker, InfraElevageDataChecker>(LordarenDatabases.InfraElevage, new SqlServerConnectionString(databases.InfraElevage), workerOptions);

        dbStore.RegisterDB<ElevageDapperDataWorker, ElevageDataChecker>(LordarenDatabases.Elevage, new SqlServerConnectionString(databases.Elevage));

        dbStore.RegisterDB<BelterexIpgDapperDataWorker, BelterexIpgDapperDataChecker>(LordarenDatabases.BelterexIpg, new SqlServerConnectionString(databases.BelterexIpg));

        dbStore.RegisterDB<BelterexIpg2DapperDataWorker, BelterexIpg2DapperDataChecker>(
            LordarenDatabases.BelterexIpg2,
            new SqlServerConnectionString(databases.BelterexIpg2));

        dbStore.RegisterDB<BelterexCpbDapperDataWorker, BelterexCpbDapperDataChecker>(LordarenDatabases.BelterexCpb, new SqlServerConnectionString(databases.BelterexCpb));

        dbStore.RegisterDB<BelterexPerfDapperDataWorker, BelterexPerfDapperDataChecker>(
            LordarenDatabases.BelterexPerf,
            new SqlServerConnectionString(databases.BelterexPerf));

        dbStore.RegisterDB<EdeDapperDataWorker, EdeDapperDataChecker>(LordarenDatabases.EdeNew, new SqlServerConnectionString(databases.EdeNew));

        dbStore.RegisterDB<InterServicesDapperDataWorker, InterServicesDapperDataChecker>(
            LordarenDatabases.InterServicesNew,
            new SqlServerConnectionString(databases.InterServicesNew));

        // The OCTAGRI source is registered under the OctagriProd key with a worker type only, no
        // checker, and its connection string comes from the Octagri setting.
        dbStore.RegisterDB<OctagriProdDapperDataWorker>(LordarenDatabases.OctagriProd, new PostgreSqlConnectionString(databases.Octagri));

        // MuseCaia is the only Oracle connection, and like OCTAGRI it is registered without a
        // checker type.
        dbStore.RegisterDB<ComptaMuseDapperDataWorker>(LordarenDatabases.MuseCaia, new OracleConnectionString(databases.MuseCaia));

        // The older InterServices and Ede databases are registered under their own keys, alongside
        // the newer ones.
        dbStore.RegisterDB<InterServicesOldDapperDataWorker, InterServicesOldDapperDataChecker>(
            LordarenDatabases.InterServicesOld,
            new SqlServerConnectionString(databases.InterServicesOld));

        dbStore.RegisterDB<EdeOldDapperDataWorker, EdeOldDapperDataChecker>(LordarenDatabases.EdeOld, new SqlServerConnectionString(databases.EdeOld));

        logger.LogInformation("Finished JobRunner services configuration.");

        return app;
    }
}
