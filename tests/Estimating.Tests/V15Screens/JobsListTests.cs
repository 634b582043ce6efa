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

        JobsViewModel JobsDialog(string answer)
        {
            v15.Answer(answer);
            var vm = v15.Kernel.Get<JobsViewModel>();
            vm.Jobs = v15.Kernel.Get<IJobService>().Find().ToList();
            return vm;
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
