/*
 * Wires up the service container in one pass: runs the platform's own setup callback, registers
 * the platform services as the factories it is given, registers one new instance of each shared
 * service built here, and then registers a factory for the in-memory repository manager. This has
 * to run before anything resolves these interfaces, since FileDownloadService, for one, resolves
 * its dependencies in field initializers when it is constructed.
 */
using System;
using TelriTix.Mobile.Common.Repositories.Interfaces;
using TelriTix.Mobile.Common.Repositories.Memory;
using TelriTix.Mobile.Common.Services.Impl;
using TelriTix.Mobile.Common.Services.Interfaces;
using Toolbox.Portable.Services;
using ToolboxLib = Toolbox.Portable.Infrastructure.ServiceContainer;

namespace TelriTix.Mobile.Common
{
    /// <summary>
    /// registers the services used by the app
    /// </summary>
    public static class Bootstrap
    {
        public static void Begin(Func<ILocationService> locationService
                                 , Func<IBaseUrl> baseUrlService
                                 , Func<IAlertService> alertService
                                 , Func<ILocalizeService> localizeService
                                 , Func<IFileZipService> fileZipService
                                 , Func<IFileDownloadService> fileDownloadService
                                 , Func<IFileStorageService> fileStorageService
                                 , Func<ILaunchAppService> launchAppService
                                 , Action platformSpecificBegin
                                 , bool persistData = false)
        {
            // The platform callback runs before any registration below, so none of these services
            // are registered yet while it executes.
            platformSpecificBegin();

            // platform services
            ToolboxLib.Register<ILocationService>(locationService);
            ToolboxLib.Register<IBaseUrl>(baseUrlService);
            ToolboxLib.Register<IAlertService>(alertService);
            ToolboxLib.Register<ILaunchAppService>(launchAppService);
            ToolboxLib.Register<ILocalizeService>(localizeService);
            ToolboxLib.Register<IFileZipService>(fileZipService);
            ToolboxLib.Register<IFileDownloadService>(fileDownloadService);
            ToolboxLib.Register<IFileStorageService>(fileStorageService);

            // common services
            ToolboxLib.Register<ISettingsService>(new SettingsService());
            ToolboxLib.Register<IContentCategoryService>(new ContentCategoryService());
            ToolboxLib.Register<IContentCategoryElementService>(new ContentCategoryElementService());
            ToolboxLib.Register<ICountryService>(new CountryService());
            ToolboxLib.Register<IPersonaService>(new PersonaService());
            ToolboxLib.Register<ISplashService>(new SplashService());

            // Only an in-memory repository manager exists; passing true throws
            // NotSupportedException at this point, after every service above is already
            // registered, so IRepositoryManager is left unregistered.
            if (persistData)
            {
                throw new NotSupportedException("No persist data required");
            }

            // Registered as a factory lambda, so the container builds the manager rather than this
            // method.
            ToolboxLib.Register<IRepositoryManager>(() => new MemoryRepositoryManager());
        }
    }
}
