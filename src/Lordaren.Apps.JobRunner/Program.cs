/*
 * Builds the job-runner host with Information-level logging, registers its services, applies its
 * configuration, then runs until shutdown.
 */
using GallaTor.Hosting;
using Lordaren.Apps.JobRunner.Startup;
using Microsoft.Extensions.Hosting;
using Serilog.Events;

var builder = new LoggedHostApplicationBuilder(args, lc => lc.SerilogConfigureForJobRunner(LogEventLevel.Information));
builder.RegisterServicesForJobRunner();

var app = builder.Build();
app.ConfigureJobRunner();
await app.RunAsync();
