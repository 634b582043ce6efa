using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FendeVio.Controls.Jobs;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services.Data;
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

        JobsViewModel JobsDialog(string answer, List<string> shown)
        {
            v15.Kernel.Unbind<FendeVio.UIFramework.Dialogs.IMessageDialog>();
            v15.Kernel.Bind<FendeVio.UIFramework.Dialogs.IMessageDialog>().ToConstant(V15Screen.Dialog(answer, shown));
            var vm = v15.Kernel.Get<JobsViewModel>();
            vm.Jobs = v15.Kernel.Get<IJobService>().Find().ToList();
            return vm;
        }

        int NewJobWithAnElevation(string name)
        {
            var job = new JobModel { Name = name, Status = "Bid", Estimator = "O'Neil", BidDate = new DateTime(2024, 3, 5) };
            v15.Kernel.Get<IJobService>().Insert(job);
            var system = new FramingSystem { JobId = job.Id, Description = "Job copy of a storefront system", FrameType = "Storefront", Profile = 1.75, LastModified = DateTime.Today };
            v15.Kernel.Get<IFramingSystemService>().Insert(system);
            v15.Kernel.Get<IElevationService>().Insert(new ElevationModel { JobId = job.Id, FrameId = system.Id, Name = "E1", Code = "A1", Quantity = 2, OriginalWidth = 120.5, OriginalHeight = 96.25 });
            return job.Id;
        }

        // Jobs list, Copy: the selected job is loaded, exported and imported again as "Copy of ..." with its
        // elevation and framing system, and the new job becomes the selection.
        [Fact]
        public void CopyingTheSelectedJobAddsACopyWithItsElevationsAndSelectsIt()
        {
            v15.Kernel.Get<IUserDefaultsService>().Insert(new UserDefaults { UserId = 1 });
            v15.Kernel.Get<IDrawingSettingsService>().Insert(1, new DrawingSettings());
            v15.Kernel.Get<ILaborFrameTypeService>().Insert(new LaborFrameType { FrameType = "Storefront" });
            var jobId = NewJobWithAnElevation("Main St. Storefront");
            var shown = new List<string>();
            var vm = JobsDialog("Yes", shown);

            vm.SelectedJob = vm.Jobs.Single(j => j.Id == jobId);
            vm.CopyJobCommand.Execute(null);

            Assert.True(shown.Count == 0, string.Join("\n", shown));
            Assert.Equal(2, vm.Jobs.Count);
            Assert.NotEqual(jobId, vm.SelectedJob.Id);
            Assert.Equal("Copy of Main St. Storefront", vm.SelectedJob.Name);
            var copied = v15.Kernel.Get<IElevationService>().FindByJobId(vm.SelectedJob.Id).Single();
            Assert.Equal("A1", copied.Code);
            Assert.Single(v15.Kernel.Get<IFramingSystemService>().FindByJobId(vm.SelectedJob.Id));
        }

        // Jobs list, Delete: after a Yes the selected jobs go with their framing systems; a No keeps them.
        [Fact]
        public void DeletingSelectedJobsAsksFirstAndRemovesThemWithTheirFramingSystems()
        {
            var keep = NewJobWithAnElevation("Keep");
            var drop = NewJobWithAnElevation("Drop");

            var shown = new List<string>();
            var vm = JobsDialog("No", shown);
            vm.SelectedJob = vm.Jobs.Single(j => j.Id == drop);
            vm.SelectedJobs = new ObservableCollection<JobModel> { vm.SelectedJob };
            vm.DeleteJobCommand.Execute(null);
            Assert.Equal(2, v15.Kernel.Get<IJobService>().Find().Count());

            vm = JobsDialog("Yes", shown);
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
