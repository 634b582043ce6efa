/*
 * Drives glass product editing, glass validation, glass-cut command lookup, block pricing and
 * glass-cut saving through their view models and helpers, with each test building its own
 * products, job and elevations. Service interfaces are DispatchProxy instances, made by the helper
 * at the end of this class or by Fake.Of, whose handlers pick a reply by member name, so property
 * getters appear as names such as get_GlassTypes. Handlers also copy the arguments of the calls a
 * test cares about into local lists or counters. The view model tests follow the screen's order:
 * construct with the proxies, set WindowManager, call OnNavigatedTo with a request, change fields,
 * then save, and then read the recorded calls and the changed models.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Estimating.Tests.UiMain;
using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FluentValidation;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Glass;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

public class GlassTests
{
    [Fact]
    public void Editing_a_glass_product_blocks_save_while_invalid_then_saves_it_through_the_api_and_returns_it()
    {
        // The product has type t1 and a price of 10, so the glass type option and the later price
        // change can both be checked against it.
        var product = new GlassProduct("1in IG Clear", "t1", false)
        {
            Id = "g1", Thickness = 1, TotalMaterialThickness = 0.5, Panes = 2, PricePerSquareMeterOrFoot = 10m,
        };
        // Collects each product passed to UpdateAsync, so the test can check that exactly one save
        // reached the API and that it was this instance.
        var updated = new List<GlassProduct>();
        // Collects the first argument of each GoBack call, or null when GoBack gets no argument.
        var returned = new List<object?>();

        // Only GetAllAsync gets a result, one type with Id t1; every other member of this service
        // returns null.
        var glassTypes = DispatchProxy<IGlassTypesService>((name, _) =>
            name == "GetAllAsync" ? Task.FromResult(new List<GlassType> { new("Insulating") { Id = "t1" } }) : null);
        // Every call returns a completed task, and UpdateAsync also records the product it was
        // given.
        var glassProducts = DispatchProxy<IGlassProductsService>((name, args) =>
        {
            if (name == "UpdateAsync") updated.Add((GlassProduct)args![0]!);
            return Task.CompletedTask;
        });
        // The API client hands out the two service proxies through their property getters; any
        // other member returns null.
        var api = DispatchProxy<IApiClient>((name, _) => name switch
        {
            "get_GlassTypes" => glassTypes,
            "get_GlassProducts" => glassProducts,
            _ => null,
        });
        // Every IAppService member returns null, get_Job included.
        var app = DispatchProxy<IAppService>((_, _) => null);
        var windows = DispatchProxy<IWindowManager>((name, args) =>
        {
            if (name == "GoBack") returned.Add(args!.Length > 0 ? args[0] : null);
            return null;
        });

        // WindowManager is set after construction through the initializer; saving reaches it
        // through GoBack.
        var vm = new AddGlassProductViewModel(new EventAggregator(), new MemoryLocalSettings(), api, app, new UpdatesPanelTests.Logger())
        {
            WindowManager = windows,
        };
        // Edit mode carries the existing product, which the view model edits and later saves as
        // the same instance.
        var request = new AddGlassNavigationRequest(ModificationMode.Edit, null, false, product);
        // The request travels under the key "request"; after this call the title, the glass type
        // list and the wrapped product are ready.
        vm.OnNavigatedTo(new NavigationContext(null, null, new NavigationParameters { { "request", request } }));

        Assert.Equal("Edit Glass Product", vm.Title);
        // Each glass type option carries the type Id as Value and the type name as DisplayText.
        Assert.Contains(vm.GlassTypeList, t => (string)t.Value == "t1" && t.DisplayText == "Insulating");
        Assert.True(vm.SaveCommand.CanExecute());

        // An empty description makes the wrapped glass report errors, and SaveCommand's CanExecute
        // follows that.
        vm.Glass.Description = "";
        Assert.True(vm.Glass.HasErrors);
        Assert.False(vm.SaveCommand.CanExecute());

        vm.Glass.Description = "1in IG Low-E";
        // The price set through PricePerSquareFoot ends up in the product's
        // PricePerSquareMeterOrFoot, as checked after saving.
        vm.Glass.PricePerSquareFoot = 12.5m;
        Assert.True(vm.SaveCommand.CanExecute());
        // Saving calls UpdateAsync once and then GoBack with the product.
        vm.SaveCommandExecute();

        var saved = Assert.Single(updated);
        // Same instance: the edits land on the product that was passed in.
        Assert.Same(product, saved);
        Assert.Equal("1in IG Low-E", saved.Description);
        Assert.Equal(12.5m, saved.PricePerSquareMeterOrFoot);
        Assert.Same(product, Assert.Single(returned));
    }

    [Fact]
    public void Editing_a_glass_product_reprices_only_the_open_job_elevations_that_use_it()
    {
        var product = new GlassProduct("1in IG Clear", "t1", false)
        {
            Id = "g1", Thickness = 1, TotalMaterialThickness = 0.5, Panes = 2, PricePerSquareMeterOrFoot = 10m,
        };
        // Each elevation holds one command with row and panel 0 and the fourth argument true,
        // which matches any cut (see the lookup test below). One names g1 and one names g2, and
        // each elevation stores its own glass price.
        var usesIt = new Elevation { Commands = { new GlassCommand(0, 0, "g1", true, false) }, GlassPricePerSquareFoot = 10m };
        var usesOther = new Elevation { Commands = { new GlassCommand(0, 0, "g2", true, false) }, GlassPricePerSquareFoot = 30m };
        var job = new Job { Elevations = new List<Elevation> { usesIt, usesOther } };
        // Fake.Of returns the proxy and hands out its controller; On registers a reply by member
        // name, and On calls can be chained.
        var glassTypes = Fake.Of<IGlassTypesService>(out var typesFake);
        // An empty type list is enough, since this test checks only repricing.
        typesFake.On("GetAllAsync", _ => Task.FromResult(new List<GlassType>()));
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_GlassTypes", _ => glassTypes).On("get_GlassProducts", _ => Fake.Of<IGlassProductsService>());
        var app = Fake.Of<IAppService>(out var appFake);
        // get_Job returns the job, which is how saving reaches its elevations.
        appFake.On("get_Job", _ => job);

        var vm = new AddGlassProductViewModel(new EventAggregator(), new MemoryLocalSettings(), api, app, new UpdatesPanelTests.Logger())
        {
            WindowManager = Fake.Of<IWindowManager>(),
        };
        vm.OnNavigatedTo(new NavigationContext(null, null,
            new NavigationParameters { { "request", new AddGlassNavigationRequest(ModificationMode.Edit, null, false, product) } }));
        // Only the price changes, from 10 to 12.5.
        vm.Glass.PricePerSquareFoot = 12.5m;
        vm.SaveCommandExecute();

        // The elevation whose command names g1 takes 12.5, and the one naming g2 keeps 30, so
        // repricing is chosen by the command's glass product id.
        Assert.Equal(12.5m, usesIt.GlassPricePerSquareFoot);
        Assert.Equal(30m, usesOther.GlassPricePerSquareFoot);
    }

    [Fact]
    public void The_validator_checks_thickness_by_the_unit_rule_set_and_lite_thickness_against_overall()
    {
        var validator = new GlassProductValidator();
        // Overall 6 and lites 5 with one pane pass every common rule; only the Imperial thickness
        // limit rejects it.
        var thick = new GlassProduct("Thick", "t1", false) { Thickness = 6, TotalMaterialThickness = 5, Panes = 1 };

        // Without a unit rule set only the common rules run: 6 in. passes.
        Assert.True(validator.Validate(thick).IsValid);
        // Rule sets are named explicitly, and including "default" keeps the common rules running
        // beside the unit set.
        var imperial = validator.Validate(thick, o => o.IncludeRuleSets("default", "Imperial"));
        Assert.Contains(imperial.Errors, e => e.PropertyName == nameof(GlassProduct.Thickness));
        // The Metric rule set accepts the same 6, so the limit depends on the unit rule set
        // chosen.
        Assert.True(validator.Validate(thick, o => o.IncludeRuleSets("default", "Metric")).IsValid);

        // Lites of 1.25 against an overall of 1 break the rule that lites must not exceed overall
        // thickness.
        var lites = new GlassProduct("IG", "t1", false) { Thickness = 1, TotalMaterialThickness = 1.25, Panes = 2 };
        var result = validator.Validate(lites);
        Assert.Contains(result.Errors, e => e.ErrorMessage == "Total Lite(s) Thickness must be less than or equal to Overall Thickness");

        // An empty description, a null type, five panes and an empty layer list each give an error
        // keyed by its property name.
        var missing = new GlassProduct("", null, false) { Thickness = 1, TotalMaterialThickness = 1, Panes = 5, Layers = new List<GlassProductLayer>() };
        var names = validator.Validate(missing).Errors.Select(e => e.PropertyName).ToList();
        Assert.Contains(nameof(GlassProduct.Description), names);
        Assert.Contains(nameof(GlassProduct.GlassTypeId), names);
        Assert.Contains(nameof(GlassProduct.Panes), names);
        Assert.Contains(nameof(GlassProduct.Layers), names);
    }

    [Fact]
    public void The_validator_asks_for_a_muntin_profile_once_for_a_count_and_for_equal_lites_spacing_only()
    {
        var validator = new GlassProductValidator();
        // Builds an otherwise valid two-pane product, so any error comes only from the muntin
        // settings given.
        GlassProduct WithMuntins(GlassMuntinSettings muntins) =>
            new("Grid", "t1", false) { Thickness = 1, TotalMaterialThickness = 0.5, Panes = 2, Muntins = muntins };

        // Equal style with a horizontal count of 2 needs a horizontal profile; the max spacing
        // also set here adds no second message, so exactly one error comes back.
        var counted = validator.Validate(WithMuntins(new GlassMuntinSettings { Style = GlassMuntinStyle.Equal, HorizontalCount = 2, MaxHorizontalSpacing = 12 }));
        Assert.Equal(new[] { "Horizontal muntin profile is required when a count is set." }, counted.Errors.Select(e => e.ErrorMessage));

        // Equal style with only a vertical max spacing asks for a vertical profile.
        var spaced = validator.Validate(WithMuntins(new GlassMuntinSettings { Style = GlassMuntinStyle.Equal, MaxVerticalSpacing = 12 }));
        Assert.Equal(new[] { "Vertical muntin profile is required when max spacing is set." }, spaced.Errors.Select(e => e.ErrorMessage));

        // Prairie style with the same spacing passes, so the spacing rule applies to Equal style
        // and not to Prairie.
        var prairie = validator.Validate(WithMuntins(new GlassMuntinSettings { Style = GlassMuntinStyle.Prairie, MaxVerticalSpacing = 12 }));
        Assert.True(prairie.IsValid);
    }

    [Fact]
    public void A_glass_cut_finds_its_own_cell_command_before_the_row_and_then_the_elevation_command()
    {
        // The first two arguments are matched against the cut's row and panel indexes. The row
        // command has its last flag true, and the elevation-wide one has its fourth flag true.
        var cell = new GlassCommand(1, 2, "cell", false, false);
        var row = new GlassCommand(1, 0, "row", false, true);
        var elevationWide = new GlassCommand(0, 0, "all", true, false);
        // The list runs widest first, so choosing the cell command depends on priority and not on
        // list order.
        var elevation = new Elevation { Commands = new List<ElevationCommand> { elevationWide, row, cell } };

        GlassCutsDataRow Cut(int rowIndex, int panelIndex) =>
            new(new GlassCut("c1", "A1", "e1", "1", "p1", null) { RowIndex = rowIndex, PanelIndex = panelIndex }, "A1", "Clear");

        // Cut (1,2) matches the cell command. Cut (1,3) has no cell command and falls to the row 1
        // command. Cut (2,2) matches neither and gets the elevation-wide one. An elevation with no
        // commands gives null.
        Assert.Same(cell, GlassCommandHelpers.FindGlassCommandForCut(elevation, Cut(1, 2)));
        Assert.Same(row, GlassCommandHelpers.FindGlassCommandForCut(elevation, Cut(1, 3)));
        Assert.Same(elevationWide, GlassCommandHelpers.FindGlassCommandForCut(elevation, Cut(2, 2)));
        Assert.Null(GlassCommandHelpers.FindGlassCommandForCut(new Elevation(), Cut(1, 2)));

        // Each option wraps the product as Value and shows its name as DisplayText.
        var options = GlassCommandHelpers.BuildGlassProductOptions(new[] { new GlassProduct("Clear", "t1", false) { Id = "p1" } });
        Assert.Equal("p1", Assert.Single(options).Value.Id);
        Assert.Equal("Clear", options[0].DisplayText);
    }

    [Fact]
    public void A_glass_block_rounds_up_to_even_inches_and_bills_at_least_the_minimum_block_area()
    {
        // The price is 10 per square foot, and the minimum billed area is 5.
        var product = new GlassProduct("Clear", "t1", false) { PricePerSquareMeterOrFoot = 10m, MinimumBlockArea = 5 };

        // 23.25 x 25 rounds up to even inches, 24 x 26, which is 624 sq in or about 4.33 sq ft.
        // That is below the minimum of 5, so it is billed as 5 x 10 = 50.
        var small = new FinalGlassListItem(product, "Clear") { Width = 23.25, Height = 25 };
        Assert.Equal("24 x 26", small.BlockSize);
        Assert.Equal(50m, small.BlockPrice);

        // 36 is already even and 47.5 rounds up to 48. BlockArea 1728 sq in is 12 sq ft, above the
        // minimum, so the price is 12 x 10 = 120.
        var large = new FinalGlassListItem(product, "Clear") { Width = 36, Height = 47.5 };
        Assert.Equal(36 * 48, large.BlockArea);
        Assert.Equal(120m, large.BlockPrice);
    }

    [Fact]
    public void A_user_modified_cut_keeps_its_row_and_panel_in_the_saved_modification_but_an_added_one_does_not()
    {
        // Each row is cut c1 at row 2, panel 3, 20 x 30 and quantity 1, and rows differ only in
        // state.
        GlassCutsDataRow Row(GlassCutState state) =>
            new(new GlassCut("c1", "A1", "e1", "1", "p1", new GlassCutDimension { Width = 20, Height = 30 }) { RowIndex = 2, PanelIndex = 3, Quantity = 1, State = state }, "A1", "Clear");

        // A Modified cut keeps row 2 and panel 3 in its modification model, along with its width
        // and height.
        var modified = Row(GlassCutState.Modified).ToModificationModel();
        Assert.Equal((2, 3), (modified.RowIndex, modified.PanelIndex));
        Assert.Equal((20.0, 30.0), (modified.Width, modified.Height));
        Assert.True(Row(GlassCutState.Modified).IsModifiedByUser);

        // An Added cut gets null row and panel indexes.
        var added = Row(GlassCutState.Added).ToModificationModel();
        Assert.Null(added.RowIndex);
        Assert.Null(added.PanelIndex);
    }

    [Fact]
    public void A_glass_cut_whose_job_save_failed_is_added_once_when_saved_again()
    {
        var job = new Job { GlassProducts = new List<GlassProduct> { new("Clear", "t1", false) { Id = "g1" } } };
        // Counts UpdateJob calls so that only the first one fails.
        var saves = 0;
        var patch = Fake.Of<IJobPatchClient>(out var patchFake);
        // The first UpdateJob faults with "offline", and every later call succeeds.
        patchFake.On("UpdateJob", _ => ++saves == 1 ? Task.FromException(new System.Exception("offline")) : Task.CompletedTask);
        var api = Fake.Of<IApiClient>(out var apiFake);
        apiFake.On("get_JobPatchClient", _ => patch);
        var app = Fake.Of<IAppService>(out var appFake);
        appFake.On("get_Job", _ => job);

        var vm = new AddEditGlassCutsViewModel(api, new UpdatesPanelTests.Logger(), app) { WindowManager = Fake.Of<IWindowManager>() };
        vm.OnNavigatedTo(null!);
        vm.Quantity = 2;
        vm.Width = 24;
        vm.Height = 36;

        // The first save shows the exception message behind an "Unexpected error: " prefix.
        vm.SaveCommand.Execute();
        Assert.Equal("Unexpected error: offline", vm.ErrorMessage);
        // The second save clears the error, and the job holds a single modification with the
        // entered values, not one from each attempt.
        vm.SaveCommand.Execute();

        Assert.Null(vm.ErrorMessage);
        var cut = Assert.Single(job.GlassListModifications);
        Assert.Equal((2, 24.0, 36.0), (cut.Quantity, cut.Width, cut.Height));
    }

    /// <summary>
    /// Creates a T proxy with UpdatesPanelTests.FakeApi as its base and routes every call to the
    /// handler with the method name and arguments. The handler's return value becomes the call's
    /// result, and the cast goes through object because T and FakeApi are unrelated to the
    /// compiler.
    /// </summary>
    private static T DispatchProxy<T>(System.Func<string, object?[]?, object?> handler)
    {
        var proxy = System.Reflection.DispatchProxy.Create<T, UpdatesPanelTests.FakeApi>();
        ((UpdatesPanelTests.FakeApi)(object)proxy!).Handler = (m, a) => handler(m.Name, a);
        return proxy;
    }
}
