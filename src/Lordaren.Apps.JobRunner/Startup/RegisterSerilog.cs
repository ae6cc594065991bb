/*
 * Configures Serilog for the job runner. Events are enriched from the log context, so the TaskInfo
 * properties pushed by the jobs reach every line. They are then written both to the console and to
 * a local OpenTelemetry collector over gRPC, with both sinks filtered at the same minimum level.
 */
using Serilog;
using Serilog.Events;
using GallaTor.Logging.Serilog;

namespace Lordaren.Apps.JobRunner.Startup;

public static class RegisterSerilog
{
    public static void SerilogConfigureForJobRunner(this LoggerConfiguration loggerConfiguration, LogEventLevel minLevel)
    {
        // FromLogContext must stay in the chain, or the TaskInfo properties pushed by the jobs
        // would never reach the console or OpenTelemetry output.
        loggerConfiguration.Enrich.FromLogContext()
            .Filter.ExcludeLoggerOfType<Microsoft.AspNetCore.Diagnostics.ExceptionHandlerMiddleware>()
            .WriteTo.Console(minLevel, "[{Timestamp:yyyy-MM-dd HH:mm:ss} {Level:u3}] {Entete1}{Entete2}{Entete3}{Message:lj}{NewLine}{Exception}")
            .WriteTo.OpenTelemetry("http://localhost:4317", Serilog.Sinks.OpenTelemetry.OtlpProtocol.Grpc, null, null, null, minLevel);
    }
}
