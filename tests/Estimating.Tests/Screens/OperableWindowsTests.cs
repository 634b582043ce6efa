/*
 * Tests the operable window template screens: the standard and hung template view-models, their
 * panel direction options, and the add/edit screen that saves a catalog template.
 * EditCatalogTemplate opens the add/edit view-model in Edit mode over a template view-model
 * through OnNavigatedTo. It uses DispatchProxy-built services that record each UpdateAsync model
 * and each GoBack argument into lists, which the tests read after Save. Changing the panel count
 * edits the template view-model's panel list in place; Save turns that view-model back into a
 * model and sends it to the template service.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.UI.OperableWindows;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

public class OperableWindowsTests
{
    [Fact]
    public void Editing_a_catalog_window_template_adds_a_panel_sets_its_swing_and_updates_the_template()
    {
        // A horizontally divided two-panel template: the first panel swings left and the second is
        // fixed.
        var model = new StandardPanelWindowTemplate("Casement pair")
        {
            Id = "w1",
            Type = OperableWindowTemplateType.Standard,
            Divide = Orientation.Horizontal,
            WindowPanels = new List<WindowPanel> { new() { Swing = Side.Left }, new() { Swing = Side.None } },
        };
        var template = new StandardPanelWindowTemplateViewModel(model);
        // The description counts the panels and shows one mark for each: ◁ for the left swing and
        // x for the fixed panel.
        Assert.Equal("2 Panels: ◁x", template.CharacteristicsDescription);

        var (vm, updated, returned, logger) = EditCatalogTemplate(template);

        Assert.Equal("Edit (Casement pair) - Window Template", vm.Title);
        Assert.Equal(2, vm.NumberOfPanels);
        Assert.Equal(OperableWindowTemplateType.Standard, vm.WindowTemplateType);

        // Nine is above the limit, so the count is held at 6.
        vm.NumberOfPanels = 9;
        Assert.Equal(6, vm.NumberOfPanels);
        // Going back to 3 leaves a third panel in the template's list; DisplayIndex counts from 1,
        // so that panel shows 3.
        vm.NumberOfPanels = 3;
        var added = template.WindowPanels[2];
        Assert.Equal(3, added.DisplayIndex);
        // A standard template offers Fixed plus all four sides.
        Assert.Equal(new[] { "Fixed", "Left", "Right", "Top", "Bottom" }, added.PanelDirectionOptions.Select(o => o.DisplayText));
        // Choosing Right sets the swing of the new panel, and Save carries it through as
        // Side.Right.
        added.SelectedDirectionOption = added.PanelDirectionOptions.Single(o => o.DisplayText == "Right");

        // Save sends one UpdateAsync with the model built from the edited template, then goes back
        // with the template view-model itself.
        vm.SaveCommand.Execute();

        Assert.Empty(logger.Caught);
        var saved = Assert.IsType<StandardPanelWindowTemplate>(Assert.Single(updated));
        Assert.Equal("w1", saved.Id);
        Assert.Equal(Orientation.Horizontal, saved.Divide);
        // The first two swings are unchanged, and the third is Right.
        Assert.Equal(new[] { Side.Left, Side.None, Side.Right }, saved.WindowPanels.Select(p => p.Swing));
        Assert.Same(template, Assert.Single(returned));
    }

    [Fact]
    public void A_hung_template_offers_fixed_up_and_down_and_keeps_a_swing_it_does_not_offer_until_it_is_chosen()
    {
        var model = new HungWindowTemplate("Single hung")
        {
            WindowPanels = new List<WindowPanel> { new() { Swing = Side.Top }, new() { Swing = Side.None } },
        };

        // The hung model is built with a Top panel and a fixed panel, and its Divide is never set.
        var hung = new HungWindowTemplateViewModel(model);

        Assert.Equal(OperableWindowTemplateType.Hung, hung.Type);
        Assert.Equal("Hung", hung.OperableWindowTemplateTypeName);
        Assert.Equal("2 Panels: ↑x", hung.CharacteristicsDescription);
        var top = hung.WindowPanels[0];
        // Each option's Value holds a Side; a hung panel offers only None, Top and Bottom, shown
        // as Fixed, Up and Down.
        Assert.Equal(new[] { (Side.None, "Fixed"), (Side.Top, "Up"), (Side.Bottom, "Down") },
            top.PanelDirectionOptions.Select(o => ((Side)o.Value, o.DisplayText)));
        Assert.Equal("Up", top.SelectedDirectionOption.DisplayText);

        // Switching the panel to a sliding template offers no Top: the first option (Fixed) is chosen.
        top.ResetPanelDirectionOptions(OperableWindowTemplateType.Sliding);
        // The sliding list has no Top, so the selection falls to its first entry and the panel's
        // Side becomes None.
        Assert.Equal(Side.None, top.Side);

        // ToModel returns a HungWindowTemplate whose Divide is Vertical, although the test never
        // set one.
        var back = (HungWindowTemplate)hung.ToModel();
        Assert.Equal(OperableWindowTemplateType.Hung, back.Type);
        Assert.Equal(Orientation.Vertical, back.Divide);
    }

    [Fact]
    public void Fewer_panels_on_a_hung_template_drop_the_highest_numbered_panels()
    {
        // Three panels: Top, Bottom, and a fixed one.
        var model = new HungWindowTemplate("Triple hung")
        {
            Id = "h1",
            WindowPanels = new List<WindowPanel> { new() { Swing = Side.Top }, new() { Swing = Side.Bottom }, new() { Swing = Side.None } },
        };
        var (vm, updated, _, logger) = EditCatalogTemplate(new HungWindowTemplateViewModel(model));

        // Going down to 2 removes the last panel, the fixed one, and keeps the Top and Bottom
        // swings.
        vm.NumberOfPanels = 2;
        vm.SaveCommand.Execute();

        Assert.Empty(logger.Caught);
        var saved = Assert.IsType<HungWindowTemplate>(Assert.Single(updated));
        Assert.Equal(new[] { Side.Top, Side.Bottom }, saved.WindowPanels.Select(p => p.Swing));
    }

    // The add/edit screen opened to edit a catalog template, over a template service that records each update
    // and a window manager that records what Save goes back with.
    private static (OperableWindowTemplateAddViewModel, List<OperableWindowTemplate>, List<object?>, UpdatesPanelTests.Logger) EditCatalogTemplate(OperableWindowTemplateViewModel template)
    {
        // Lists filled by the proxies below, which the tests read after Save.
        var updated = new List<OperableWindowTemplate>();
        var returned = new List<object?>();
        // Every call to this service returns a completed task; only UpdateAsync also records the
        // model it was sent.
        var templates = Proxy<IOperableWindowTemplateService>((name, args) =>
        {
            if (name == "UpdateAsync") updated.Add((OperableWindowTemplate)args![0]!);
            return Task.CompletedTask;
        });
        // The API answers only get_OperableWindowTemplates; every other member returns null.
        var api = Proxy<IApiClient>((name, _) => name == "get_OperableWindowTemplates" ? templates : null);
        var logger = new UpdatesPanelTests.Logger();
        // Only the event aggregator, the API and the logger are passed; the other constructor
        // arguments are null.
        var vm = new OperableWindowTemplateAddViewModel(null!, null!, null!, null!, new EventAggregator(), null!, api, logger)
        {
            WindowManager = Proxy<IWindowManager>((name, args) =>
            {
                // Each GoBack is recorded with its first argument, or with null when it is called
                // with none.
                if (name == "GoBack") returned.Add(args!.Length > 0 ? args[0] : null);
                return null;
            }),
        };
        var request = new OperableWindowTemplateAddNavigationRequest(ModificationMode.Edit, ObjectScope.Catalog, template);
        // Navigation delivers the Edit request for a catalog template, and this sets the title,
        // panel count and type that the tests read.
        vm.OnNavigatedTo(new NavigationContext(null, null, new NavigationParameters { { "request", request } }));
        return (vm, updated, returned, logger);
    }

    /// <summary>
    /// Builds a T that sends every member call to handler with the member's name and arguments;
    /// property getters arrive under names such as get_OperableWindowTemplates.
    /// </summary>
    private static T Proxy<T>(System.Func<string, object?[]?, object?> handler)
    {
        var proxy = System.Reflection.DispatchProxy.Create<T, UpdatesPanelTests.FakeApi>();
        ((UpdatesPanelTests.FakeApi)(object)proxy!).Handler = (m, a) => handler(m.Name, a);
        return proxy;
    }
}
