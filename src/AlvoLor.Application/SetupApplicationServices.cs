/*
 * Registers the application layer in dependency injection. It binds each settings class to its
 * configuration section and adds services and handlers with scoped lifetime. While registering, it
 * also creates the GIS working subfolders on disk.
 */
using AlvoLor.Application.Common;
using AlvoLor.Application.Configurations;
using AlvoLor.Application.Handlers;
using AlvoLor.Application.Interfaces;
using AlvoLor.Application.Interfaces.Handlers;
using AlvoLor.Application.Interfaces.Services;
using AlvoLor.Application.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace AlvoLor.Application
{
	public static class SetupApplicationServices
	{
		/// <summary>
		/// Folder creation runs once here, while the container is being built, not once per scope
		/// or per job run.
		/// </summary>
		public static IServiceCollection AddApplicationServices(this IServiceCollection services, IConfiguration configuration)
		{
			services.AddOptions<CaseHandlingSettings>().Bind(configuration.GetSection("CaseHandling"));
			services.AddOptions<DatabaseSettings>().Bind(configuration.GetSection("Database"));
			services.AddOptions<CronJobSettings>().Bind(configuration.GetSection("Jobs"));
			services.AddOptions<LamSettings>().Bind(configuration.GetSection("Lam"));
			services.AddOptions<LkSettings>().Bind(configuration.GetSection("Lk"));
			services.AddOptions<LogSettings>().Bind(configuration.GetSection("Logs"));

			services.AddScoped<IGisFilesManagement, GisFilesManagement>();

			services.AddScoped<IAnswerCasesService, AnswerCasesService>();
			services.AddScoped<IAreaSwapApprovedService, AreaSwapApprovedService>();
			services.AddScoped<IGeoServices, GeoServices>();

			// Handlers
			services.AddScoped<IValidateConfigurationsHandler, ValidateConfigurationsHandler>();
			services.AddScoped<IAnswerCasesHandler, AnswerCasesHandler>();
			services.AddScoped<IClearCasesHandler, ClearCasesHandler>();
			services.AddScoped<ISyncAreaOfInterestHandler, SyncAreaOfInterestHandler>();
			services.AddScoped<ICheckApprovalAreaOfInterestHandler, CheckApprovalAreaOfInterestHandler>();
			services.AddScoped<ISystemCleanFilesHandler, SystemCleanFilesHandler>();
			services.AddScoped<ISendEmailReportHandler, SendEmailReportHandler>();

			// The Lam section is read directly because no service provider exists yet at this
			// point; Get returns null when the section is absent.
			var lamSettings = configuration.GetSection("Lam").Get<LamSettings>();
			SetupGisFolderStructure(lamSettings);

			return services;
		}

		private static void SetupGisFolderStructure(LamSettings? lamSettings)
		{
			// Directory.Exists returns false for a null path, so a missing setting and a missing
			// root folder both skip setup. The root folder itself is never created here.
			if (!Directory.Exists(lamSettings?.GisFolder))
			{
				return;
			}

			// Past the check, GisFolder is known to name an existing directory.
			var gisFolder = lamSettings.GisFolder;

			// Each subfolder is created under the root only if it is missing.
			CheckAndCreateGisFolder(gisFolder, Constants.GisFolders.WatchFolder);
			CheckAndCreateGisFolder(gisFolder, Constants.GisFolders.StageFolder);
			CheckAndCreateGisFolder(gisFolder, Constants.GisFolders.RejectedFolder);
			CheckAndCreateGisFolder(gisFolder, Constants.GisFolders.ProdFolder);
			CheckAndCreateGisFolder(gisFolder, Constants.GisFolders.HistoryFolder);
		}

		private static void CheckAndCreateGisFolder(
			string gisFolder,
			string innerFolder)
		{
			var path = Path.Combine(gisFolder, innerFolder);
			// Existing folders are left as they are, so repeated startups do not change the tree.
			if (Directory.Exists(path))
			{
				return;
			}

			Directory.CreateDirectory(path);
		}
	}
}
