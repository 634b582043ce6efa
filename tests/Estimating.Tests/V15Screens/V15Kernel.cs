using System;
using System.Collections.Generic;
using AutoMapper;
using FendeVio.Controls;
using FendeVio.Controls.DoorFrames;
using FendeVio.Controls.Doors;
using FendeVio.Controls.FramingSystems;
using FendeVio.Core.Services;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.Services.Data;
using FendeVio.Services.Settings;
using FendeVio.UIFramework.Dialogs;
using Ninject;

namespace Estimating.Tests.V15Screens
{
    /// <summary>
    /// The v15 services as FendeVio.Core's Container joins them (<see cref="V15Logic.V15Root"/>), with what the Container binds
    /// for the dialogs on top: the dialog framework, settings stores, the configurators' mapper and
    /// component part services, and a signed-in user on the catalog. The WPF message box is no option
    /// here: the dialogs get one that records what it is shown (<see cref="Shown"/>) and answers No.
    /// </summary>
    internal sealed class V15Kernel : IDisposable
    {
        public readonly V15Logic.V15Root Root = new V15Logic.V15Root();
        public readonly List<string> Shown = new List<string>();

        public V15Kernel()
        {
            var kernel = Root.Kernel;
            kernel.Bind<IDrawingSettingsService>().To<DrawingSettingsService>();
            kernel.Bind<IPartTypeService>().To<PartTypeService>();
            kernel.Bind<IFramingSystemCopyService>().To<FramingSystemCopyService>();
            kernel.Bind<ICopyJobToVendorService>().To<CopyJobToVendorService>();
            kernel.Bind<ICatalogService>().To<CatalogService>();
            kernel.Bind<ICatalogOpenerService>().To<CatalogOpenerService>();
            kernel.Bind<FendeVio.Services.Migration.ICatalogUpdateService>().To<FendeVio.Services.Migration.CatalogUpdateService>();
            kernel.Bind<IJobPartSyncService>().To<JobPartSyncService>();
            kernel.Bind<IUserSettingsStore>().To<UserSettingsStore>();
            kernel.Bind<IRecentJobsStore>().To<RecentJobsStore>();
            kernel.Bind<IFormSettingService>().To<FormSettingsService>();
            kernel.Bind<IDialogLayoutStore>().To<DialogLayoutStore>();
            kernel.Bind<IFormNavigationService>().To<FormNavigationService>().InSingletonScope();
            kernel.Bind<IMessageDialog>().ToConstant(V15Screen.Dialog("No", Shown));
            kernel.Bind<IMapper>().ToConstant(new MapperConfiguration(cfg => cfg.AddProfile<ControlsMappingProfile>()).CreateMapper());
            kernel.Bind<ComponentPartService>().To<FramingComponentPartService>()
                .WhenAnyAncestorMatches(ctx => ctx.Request.Service == typeof(FramingSystemConfiguratorViewModel));
            kernel.Bind<ComponentPartService>().To<DoorComponentPartService>()
                .WhenAnyAncestorMatches(ctx => ctx.Request.Service == typeof(DoorConfiguratorViewModel));
            kernel.Bind<ComponentPartService>().To<DoorFrameComponentPartService>()
                .WhenAnyAncestorMatches(ctx => ctx.Request.Service == typeof(DoorFrameConfiguratorViewModel));

            var app = (AppService)kernel.Get<IAppService>();
            app.User = new User { Id = 1 };
            app.CurrentCatalog = new Catalog { Name = "Sample Metal Vendor", FullPath = Root.VendorPath };
        }

        public IKernel Kernel => Root.Kernel;

        /// <summary>The dialogs' message box answers every question with <paramref name="answer"/> from now on.</summary>
        public void Answer(string answer)
        {
            Kernel.Unbind<IMessageDialog>();
            Kernel.Bind<IMessageDialog>().ToConstant(V15Screen.Dialog(answer, Shown));
        }

        public void Dispose() => Root.Dispose();
    }
}
