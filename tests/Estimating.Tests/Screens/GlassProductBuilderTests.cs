/*
 * Tests the glass product builder view model and its form. They cover editing a job's glass
 * product, the glass types bound when the builder opens, the layer-deletion rules, and how ToModel
 * fills in a blank description. Each dependency is made by Proxy, a DispatchProxy whose handler
 * gets the member name and arguments. Property getters arrive under accessor names such as
 * "get_Job", and unhandled calls return null. The editing test records calls to
 * UpdateGlassProduct, UpdateJob, ProcessElevations and GoBack. It checks that one save updates the
 * job's product, processes elevations once, patches the job and goes back with the saved product.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Core.Services;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Glass;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.Glass;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

public class GlassProductBuilderTests
{
    /// <summary>
    /// Two 1/4" lites around a 1/2" spacer: 1.0 thick in all, 0.5 of it glass material, two panes.
    /// </summary>
    private static GlassProduct InsulatedUnit() => new("1in IG", "t1", false)
    {
        Id = "g1",
        Layers = new List<GlassProductLayer> { new LiteLayer(0.25), new InsulatingLayer(0.5), new LiteLayer(0.25) },
    };

    [Fact]
    public void Editing_a_job_glass_product_adds_a_laminated_lite_and_saves_the_makeup_into_the_job()
    {
        var job = new Job { GlassProducts = new List<GlassProduct> { InsulatedUnit() } };
        var updatedInJob = new List<GlassProduct>();
        var patched = new List<Job>();
        var returned = new List<object?>();
        var processed = 0;

        // GetAllAsync answers with a task holding one glass type; every other member returns null.
        var glassTypes = Proxy<IGlassTypesService>((name, _) =>
            name == "GetAllAsync" ? Task.FromResult(new List<GlassType> { new("Insulating") { Id = "t1" } }) : null);
        var patch = Proxy<IJobPatchClient>((name, args) =>
        {
            if (name == "UpdateJob") patched.Add((Job)args![0]!);
            return Task.CompletedTask;
        });
        var api = Proxy<IApiClient>((name, _) => name switch
        {
            "get_GlassTypes" => glassTypes,
            "get_JobPatchClient" => patch,
            _ => null,
        });
        var app = Proxy<IAppService>((name, _) =>
        {
            if (name == "get_Job") return job;
            if (name == "ProcessElevations") { processed++; return Task.CompletedTask; }
            return null;
        });
        var jobOperations = Proxy<IJobOperationsService>((name, args) =>
        {
            if (name == "UpdateGlassProduct") updatedInJob.Add((GlassProduct)args![1]!);
            return null;
        });
        var logger = new UpdatesPanelTests.Logger();
        var vm = new GlassProductBuilderViewModel(api, app, logger, new SessionSettings(), jobOperations)
        {
            WindowManager = Proxy<IWindowManager>((name, args) =>
            {
                if (name == "GoBack") returned.Add(args!.Length > 0 ? args[0] : null);
                return null;
            }),
        };

        // Edit mode with job scope and id "g1" selects the product held in job.GlassProducts.
        var request = new AddGlassNavigationRequest(ModificationMode.Edit, null, false, ObjectScope.Job, null, "g1");
        vm.OnNavigatedTo(new NavigationContext(null, null, new NavigationParameters { { "request", request } }));

        Assert.True(vm.CanSaveToGlobalList);
        Assert.True(vm.GlassProduct.UsingDetailedMakeup);
        Assert.Equal(2, vm.GlassProduct.Panes);
        Assert.Equal(1.0, vm.GlassProduct.Thickness);
        Assert.Equal(0.5, vm.GlassProduct.TotalMaterialThickness);
        Assert.Contains(vm.GlassTypes, t => (string)t.Value == "t1");

        vm.AddLaminatingLayerCommand.Execute();

        Assert.Equal(5, vm.GlassProduct.Layers.Count);
        // The two added layers make the unit 0.31 thicker. Material thickness grows by 0.25 for
        // the new lite, which leaves 0.06 for the laminating layer. The pane count stays at 2.
        Assert.Equal(1.31, vm.GlassProductModel!.Thickness, 6);
        Assert.Equal(0.75, vm.GlassProductModel.TotalMaterialThickness, 6);
        Assert.Equal(2, vm.GlassProductModel.Panes);

        vm.GlassProduct.Description = "1in IG laminated inboard";
        vm.SaveCommand.Execute();

        Assert.Empty(logger.Caught);
        var saved = Assert.Single(updatedInJob);
        Assert.Equal("g1", saved.Id);
        Assert.Equal("1in IG laminated inboard", saved.Description);
        Assert.Equal(new[] { "LiteLayer", "InsulatingLayer", "LiteLayer", "LaminatingLayer", "LiteLayer" },
            saved.Layers!.Select(l => l.GetType().Name));
        // One save runs elevation processing exactly once.
        Assert.Equal(1, processed);
        // The patch must carry the same job instance the app service returned, not a copy.
        Assert.Same(job, Assert.Single(patched));
        Assert.Same(saved, Assert.Single(returned));
    }

    [Fact]
    public void The_glass_types_bound_when_the_builder_opens_include_the_catalog_types()
    {
        var glassTypes = Proxy<IGlassTypesService>((name, _) =>
            name == "GetAllAsync" ? Task.FromResult(new List<GlassType> { new("Insulating") { Id = "t1" } }) : null);
        var api = Proxy<IApiClient>((name, _) => name == "get_GlassTypes" ? glassTypes : null);
        var vm = new GlassProductBuilderViewModel(api, Proxy<IAppService>((_, _) => null), new UpdatesPanelTests.Logger(), new SessionSettings(), null!);
        var bound = new List<object>();
        // The types are captured when GlassTypes raises PropertyChanged, so the test sees the list
        // that was bound at that moment.
        vm.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(vm.GlassTypes)) bound = vm.GlassTypes.Select(t => t.Value).ToList(); };

        var request = new AddGlassNavigationRequest(ModificationMode.Create, null, false, ObjectScope.Catalog);
        vm.OnNavigatedTo(new NavigationContext(null, null, new NavigationParameters { { "request", request } }));

        Assert.Contains("t1", bound);
    }

    [Fact]
    public void A_lite_is_deleted_with_the_spacer_beside_it_and_a_spacer_cannot_be_deleted_alone()
    {
        // The builder is made without services, and its form is set straight from the model.
        var vm = new GlassProductBuilderViewModel(null!, null!, null!, new SessionSettings(), null!)
        {
            GlassProduct = GlassProductFormViewModel.FromModel(InsulatedUnit()),
        };
        var layers = vm.GlassProduct.Layers;
        var spacer = layers[1];

        // A spacer on its own cannot be deleted; trying to throws InvalidOperationException.
        Assert.Throws<System.InvalidOperationException>(() => vm.DeleteLayerCommand.Execute(spacer));

        // The first lite takes the spacer after it; a later lite takes the one before it.
        vm.AddInsulatingLayerCommand.Execute();
        // The added spacer and lite make five layers. Deleting the first lite also removes the
        // spacer after it, which leaves three.
        vm.DeleteLayerCommand.Execute(layers[0]);
        Assert.Equal(new[] { "LiteLayerViewModel", "InsulatingLayerViewModel", "LiteLayerViewModel" }, layers.Select(l => l.GetType().Name));
        // Deleting the last lite also removes the spacer before it, which leaves a single lite.
        vm.DeleteLayerCommand.Execute(layers[2]);
        var last = Assert.Single(layers);

        // The last lite stays.
        vm.DeleteLayerCommand.Execute(last);
        // Deleting the only lite leaves it in place, and the model counts one pane.
        Assert.Single(layers);
        Assert.Equal(1, vm.GlassProductModel!.Panes);
    }

    [Fact]
    public void A_form_without_a_description_takes_the_generated_one_only_for_a_detailed_makeup()
    {
        var form = GlassProductFormViewModel.FromModel(InsulatedUnit());
        form.GeneratedDescription = "1/4\" (6mm) Clear";
        // A description of only whitespace counts as none for a detailed makeup.
        form.Description = " ";

        Assert.Equal("1/4\" (6mm) Clear", form.ToModel().Description);

        form.UsingDetailedMakeup = false;
        form.Panes = 3;
        // With the plain makeup, the description is kept exactly as typed, no layers are written,
        // and the pane count comes from the form.
        var plain = form.ToModel();
        Assert.Equal(" ", plain.Description);
        Assert.Null(plain.Layers);
        Assert.Equal(3, plain.Panes);
    }

    private static T Proxy<T>(System.Func<string, object?[]?, object?> handler)
    {
        // UpdatesPanelTests.FakeApi is the DispatchProxy type. Its Handler is set after creation
        // and receives only the called member's name.
        var proxy = System.Reflection.DispatchProxy.Create<T, UpdatesPanelTests.FakeApi>();
        ((UpdatesPanelTests.FakeApi)(object)proxy!).Handler = (m, a) => handler(m.Name, a);
        return proxy;
    }
}
