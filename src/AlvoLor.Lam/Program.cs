using AlvoLor.Application;
using AlvoLor.Application.Configurations;
using AlvoLor.Domain.Models;
using AlvoLor.Infrastructure;
using AlvoLor.Infrastructure.Interfaces;
using AlvoLor.Lam.Configurations;
using AlvoLor.Lam.Helper;
using AlvoLor.Lam.Scheduler;
using CoordinateTransformer;
using CronValidator;
using GeoPackageManager;
using SquareMaker;
using TickerQ.DependencyInjection;

// The settings folder is given with --settings <folder>, else it is "settings" in the working
// directory.
var builder = WebApplication.CreateBuilder(args);
var settingsFolder = OptionsHelper.GetValue(args, "--settings") ?? Path.Combine(Directory.GetCurrentDirectory(), "settings");
builder.Configuration.AddSettingJsonFiles(builder.Environment, settingsFolder);

builder.Services
    .AddLemmyLogging(builder.Configuration)
    .AddApplicationServices(builder.Configuration)
    .AddInfrastructure(builder.Configuration)
    .AddCoordinateTransformer(builder.Configuration)
    .AddCronValidator(builder.Configuration)
    .AddSquareMaker(builder.Configuration)
    .AddGeoPackageManager(builder.Configuration)
    .AddSchedulerServices(builder.Configuration)
    .AddSingleton<SyncGate>();

var lamSettings = builder.Configuration.GetSection("Lam").Get<LamSettings>() ?? new LamSettings();
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenLocalhost(lamSettings.Port));

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<IPersistenceMigrator>().Migrate();
}

// The validation also logs in to Lk and stores the organization id that every job needs, so it
// runs before any job. With --validate settings the run stops here.
var errorCount = await ValidateSettings.RunSettingsValidation(app);
if (errorCount != 0 || string.Equals(OptionsHelper.GetValue(args, "--validate"), "settings", StringComparison.OrdinalIgnoreCase))
{
    return errorCount;
}

app.UseTickerQ();
await app.RunAsync();
return 0;
