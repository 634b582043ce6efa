/*
 * Checks that the new-elevation dialog, opened in copy mode on an existing cut-list elevation,
 * refuses a code already in use. It sets ErrorMessage, stays open and adds no elevation. Before
 * the view model is resolved, the constructor adds bindings to V15Kernel for the copy,
 * elevation-loading and user-settings services.
 */
using System;
using System.Linq;
using FendeVio.Controls.Elevations;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.UIFramework.Dialogs;
using Xunit;

namespace Estimating.Tests.V15Screens
{
    public class NewElevationDialogTests : IDisposable
    {
        readonly V15Kernel v15;

        public NewElevationDialogTests()
        {
            V15Screen.Install();
            v15 = new V15Kernel();
            v15.Kernel.Bind<IElevationCopyService>().To<ElevationCopyService>();
            v15.Kernel.Bind<IElevationLoader>().To<ElevationLoader>();
            v15.Kernel.Bind<IUserSettingsService>().To<UserSettingsService>();
        }

        public void Dispose() => v15.Dispose();

        // Elevations, Copy of a cut list: the copy cannot take the code of the elevation it is copied
        // from; the dialog says so and stays open, and no elevation is added.
        [Fact]
        public void ACopyUnderTheSourceElevationsCodeIsRefused()
        {
            // A user-defaults row for user 1 is stored before the dialog is built.
            v15.Kernel.Get<IUserDefaultsService>().Insert(new UserDefaults { UserId = 1 });
            // AddJob gives the job elevation A; the cut-list elevation B added next makes two.
            var jobId = v15.Root.AddJob("Main St. Storefront");
            var source = new ElevationModel
            {
                JobId = jobId, Name = "Loose cuts", Code = "B", Quantity = 1, SortIndex = 2, FinishColor = "Clear",
                Type = ElevationType.CutList, LastModified = DateTime.Today,
            };
            v15.Kernel.Get<IElevationService>().Insert(source);
            // The dialog works on the app's current job, loaded here with both elevations.
            v15.Kernel.Get<IAppService>().CurrentJob = v15.Root.Get<JobLoader>().Load(jobId, new UserDefaults(), v15.Root.VendorPath, true);
            var vm = v15.Kernel.Get<NewElevationViewModel>();
            object closedWith = null;
            vm.RequestClose += r => closedWith = r;
            vm.OnDialogOpening(new DialogParameters().Add("mode", "copy").Add("elevationId", source.Id));

            // B is the source elevation's own code, so creating the copy must fail.
            vm.ElevationCode = "B";
            vm.CreateCommand.Execute(null);

            Assert.Equal("An Elevation with the Code 'B' already exists.", vm.ErrorMessage);
            Assert.Null(closedWith);
            // Still the two elevations from setup, so the failed copy wrote nothing.
            Assert.Equal(2, v15.Kernel.Get<IElevationService>().FindByJobId(jobId).Count());
        }
    }
}
