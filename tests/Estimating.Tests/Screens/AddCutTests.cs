/*
 * Drives AddCutViewModel through adding and saving cuts and checks what it hands the window
 * manager on save.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.CutList;
using FendeVio.UI.Common.Prism;
using Prism.Events;
using Xunit;

namespace Estimating.Tests.Screens;

public class AddCutTests
{
    [Fact]
    public void Each_selected_part_stages_one_cut_and_save_hands_back_the_cuts_with_a_length()
    {
        // The constructor is invoked by reflection with only the event aggregator and local
        // settings supplied; every other parameter gets null.
        var ctor = typeof(AddCutViewModel).GetConstructors().Single();
        var args = ctor.GetParameters().Select(p =>
            p.ParameterType == typeof(IEventAggregator) ? new EventAggregator() :
            p.ParameterType == typeof(ILocalUserSettingsService) ? (object)Fake.Of<ILocalUserSettingsService>() : null).ToArray();
        var vm = (AddCutViewModel)ctor.Invoke(args);
        var windows = Fake.Of<IWindowManager>(out var windowsFake);
        vm.WindowManager = windows;
        vm.Elevations = new ObservableCollection<Elevation> { new Elevation { Id = "e1" } };
        vm.SelectedElevationId = "e1";
        vm.SelectedParts.Add(new Part("p1", "Sill"));
        vm.SelectedParts.Add(new Part("p2", "Head"));
        vm.Quantity = 2;
        vm.CutLength = 36;

        // Two selected parts with a quantity of 2 give two staged cuts, one per part.
        vm.AddCommand.Execute();
        Assert.Equal(2, vm.StagedCuts.Count);
        // A row edited down to zero in the grid is dropped on save.
        vm.StagedCuts[1].Length = 0;
        vm.SaveCommand.Execute();

        // Save passes the kept cuts as the first argument to GoBack; with one row zeroed, one cut
        // remains and the staging list is emptied.
        var returned = Assert.IsAssignableFrom<System.Collections.IList>(windowsFake.Calls.Single(c => c.Name == "GoBack").Args![0]);
        Assert.Single(returned);
        Assert.Empty(vm.StagedCuts);
    }
}
