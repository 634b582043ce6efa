using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using FendeVio.Controls.CopyToCatalogService;
using FendeVio.Controls.Jobs;
using FendeVio.Core.Services;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.Services.Data;
using FendeVio.UIFramework.Dialogs;
using Ninject;
using Xunit;

namespace Estimating.Tests.V15Screens
{
    public class JobsListTests : IDisposable
    {
        readonly V15Kernel v15;

        public JobsListTests()
        {
            V15Screen.Install();
            v15 = new V15Kernel();
        }

        public void Dispose() => v15.Dispose();

        JobsViewModel JobsDialog(string answer)
        {
            v15.Answer(answer);
            var vm = v15.Kernel.Get<JobsViewModel>();
            vm.Jobs = v15.Kernel.Get<IJobService>().Find().ToList();
            return vm;
        }

        // The catalog "Other Metal Vendor", a vendor database of its own holding the finish Bronze.
        string AddOtherVendorCatalog()
        {
            var other = Path.Combine(v15.Root.Folder, "Other Metal Vendor.mdb");
            DatabaseSchema.CreateVendorDatabase(other, V15Logic.V15Root.AppVersion);
            var otherConnection = V15Data.V15Databases.Open(other);
            new FinishService(new VendorConnectionProvider(otherConnection)).Insert(new Finish { Name = "Bronze" });
            otherConnection.Close();
            AddCatalog(new Catalog { Name = "Other Metal Vendor", FullPath = other });
            return other;
        }

        void AddCatalog(Catalog catalog)
        {
            // Insert writes the path with Windows separators; Update writes it as it is.
            v15.Kernel.Get<ICatalogService>().Insert(catalog);
            v15.Kernel.Get<ICatalogService>().Update(catalog);
        }

        // Jobs list, Copy: the selected job (one elevation on a copy of the catalog's storefront system) is
        // loaded, exported and imported again as "Copy of ..." with its elevation and framing system, and the
        // new job becomes the selection.
        [Fact]
        public void CopyingTheSelectedJobAddsACopyWithItsElevationsAndSelectsIt()
        {
            v15.Kernel.Get<IUserDefaultsService>().Insert(new UserDefaults { UserId = 1 });
            v15.Kernel.Get<IDrawingSettingsService>().Insert(1, new DrawingSettings());
            v15.Kernel.Get<ILaborFrameTypeService>().Insert(new LaborFrameType { FrameType = "Storefront" });
            var jobId = v15.Root.AddJob("Main St. Storefront");
            var vm = JobsDialog("Yes");
            var shown = v15.Shown;

            vm.SelectedJob = vm.Jobs.Single(j => j.Id == jobId);
            vm.CopyJobCommand.Execute(null);

            Assert.True(shown.Count == 0, string.Join("\n", shown));
            Assert.Equal(2, vm.Jobs.Count);
            Assert.NotEqual(jobId, vm.SelectedJob.Id);
            Assert.Equal("Copy of Main St. Storefront", vm.SelectedJob.Name);
            var copied = v15.Kernel.Get<IElevationService>().FindByJobId(vm.SelectedJob.Id).Single();
            Assert.Equal("A", copied.Code);
            Assert.Single(v15.Kernel.Get<IFramingSystemService>().FindByJobId(vm.SelectedJob.Id));
        }

        // Jobs list, Copy to Vendor on the open job: in the dialog the user picks another catalog (its first
        // finish is chosen), leaves changing framing systems for later and copies. The job's framed elevation
        // is in that catalog, on its own copy of the framing system.
        [Fact]
        public void CopyingTheOpenJobToAnotherVendorCopiesItsFramedElevation()
        {
            var jobId = v15.Root.AddJob("Main St. Storefront");
            var other = AddOtherVendorCatalog();
            v15.Kernel.Get<IAppService>().CurrentJob = v15.Root.LoadJob(jobId);
            var navigation = DispatchProxy.Create<IFormNavigationService, DialogUser>();
            ((DialogUser)(object)navigation).Open = (name, parameters) =>
            {
                Assert.Equal("CopyJobToVendorView", name);
                var dialog = v15.Kernel.Get<CopyJobToVendorViewModel>();
                object result = null;
                dialog.RequestClose += r => result = r;
                dialog.OnDialogOpening(parameters);
                dialog.SelectedCatalog = dialog.Catalogs.Single(c => c.Name == "Other Metal Vendor");
                dialog.ChangeFramingSystemsWhenComplete = false;
                dialog.CopyCommand.Execute(null);
                return result;
            };
            v15.Kernel.Unbind<IFormNavigationService>();
            v15.Kernel.Bind<IFormNavigationService>().ToConstant(navigation);
            var vm = JobsDialog("Yes");

            vm.SelectedJob = vm.Jobs.Single(j => j.Id == jobId);
            vm.CopyJobToVendorCommand.Execute(null);

            Assert.True(v15.Shown.Count == 0, string.Join("\n", v15.Shown));
            v15.Root.SetVendorConnection(other);
            var copy = v15.Kernel.Get<IJobService>().Find().Single();
            var elevation = v15.Kernel.Get<IElevationService>().FindByJobId(copy.Id).Single();
            Assert.Equal(("A", "Bronze"), (elevation.Code, elevation.FinishColor));
            var system = v15.Kernel.Get<IFramingSystemService>().FindByJobId(copy.Id).Single();
            Assert.Equal((elevation.FrameId, elevation.Id, "Storefront 2 x 4-1/2"), (system.Id, system.ElevationId, system.Description));
        }

        // Copy to Vendor: after a catalog whose finish was chosen, picking one that will not open leaves no
        // finish chosen and Copy off, rather than copying with the first catalog's finish.
        [Fact]
        public void PickingACatalogThatWillNotOpenClearsTheFinishAndTurnsCopyOff()
        {
            var jobId = v15.Root.AddJob("Main St. Storefront");
            AddOtherVendorCatalog();
            AddCatalog(new Catalog { Name = "Moved Vendor", FullPath = Path.Combine(v15.Root.Folder, "Moved Vendor.mdb") });
            var dialog = v15.Kernel.Get<CopyJobToVendorViewModel>();
            dialog.OnDialogOpening(new DialogParameters().Add("jobId", jobId));

            dialog.SelectedCatalog = dialog.Catalogs.Single(c => c.Name == "Other Metal Vendor");
            Assert.Equal("Bronze", dialog.SelectedFinish.Name);
            dialog.SelectedCatalog = dialog.Catalogs.Single(c => c.Name == "Moved Vendor");

            Assert.Contains(v15.Shown, s => s.StartsWith("ShowError: Error Loading Target Catalog"));
            Assert.Null(dialog.SelectedFinish);
            Assert.False(dialog.CopyCommand.CanExecute(null));
            dialog.CanCloseDialog();
        }

        // Jobs list on a catalog with no jobs: Import from file is on, as it needs no selected job.
        [Fact]
        public void ImportFromFileIsOnWhenTheCatalogHasNoJobs()
        {
            var vm = JobsDialog("No");

            Assert.Empty(vm.Jobs);
            Assert.True(vm.ImportFromFileCommand.CanExecute(null));
        }

        // Copy to Vendor: a lite the user added to the job by hand goes with the copy into the other catalog.
        [Fact]
        public void CopyingAJobToAnotherVendorTakesItsHandAddedLitesThere()
        {
            var jobId = v15.Root.AddJob("Main St. Storefront");
            v15.Kernel.Get<ILiteService>().Insert(new Lite { JobId = jobId, Label = "G9", Width = 30.5, Height = 40.25, Save = true });
            var other = Path.Combine(v15.Root.Folder, "Other Metal Vendor.mdb");
            DatabaseSchema.CreateVendorDatabase(other, V15Logic.V15Root.AppVersion);
            var otherConnection = V15Data.V15Databases.Open(other);

            var copyId = v15.Kernel.Get<ICopyJobToVendorService>().Copy(new CopyToVendorParameters
            {
                SourceJobId = jobId, TargetConnection = otherConnection, User = new User { Id = 1 }, TargetFinishName = "Bronze",
            });

            Assert.Equal("G9", new LiteService(new VendorConnectionProvider(otherConnection)).FindAllByJobId(copyId).Single().Label);
            otherConnection.Close();
        }

        /// <summary>The dialog service without windows: <see cref="Open"/> acts as the user in the dialog and gives what it closed with.</summary>
        public class DialogUser : DispatchProxy
        {
            public Func<string, DialogParameters, object> Open;

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                ((Action<object>)args[2])(Open((string)args[0], (DialogParameters)args[1]));
                return null;
            }
        }

        // Jobs list, Delete: after a Yes the selected jobs go with their framing systems; a No keeps them.
        [Fact]
        public void DeletingSelectedJobsAsksFirstAndRemovesThemWithTheirFramingSystems()
        {
            var keep = v15.Root.AddJob("Keep");
            var drop = v15.Root.AddJob("Drop");

            var shown = v15.Shown;
            var vm = JobsDialog("No");
            vm.SelectedJob = vm.Jobs.Single(j => j.Id == drop);
            vm.SelectedJobs = new ObservableCollection<JobModel> { vm.SelectedJob };
            vm.DeleteJobCommand.Execute(null);
            Assert.Equal(2, v15.Kernel.Get<IJobService>().Find().Count());

            vm = JobsDialog("Yes");
            vm.SelectedJob = vm.Jobs.Single(j => j.Id == drop);
            vm.SelectedJobs = new ObservableCollection<JobModel> { vm.SelectedJob };
            vm.DeleteJobCommand.Execute(null);

            Assert.Equal(2, shown.Count(s => s.StartsWith("Show: Are you sure you want to delete the selected 1 job?")));
            Assert.Equal(new[] { keep }, vm.Jobs.Select(j => j.Id));
            Assert.Empty(v15.Kernel.Get<IFramingSystemService>().FindByJobId(drop));
            Assert.Single(v15.Kernel.Get<IFramingSystemService>().FindByJobId(keep));
        }
    }
}
