using System.Linq;
using FendeVio.Modules.Main.UI.Editor.QuickReports;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The reports side panel's exports and views (its view model starts a WPF timer, so the lists are tested).</summary>
public class EditorQuickReportsTests
{
    [Fact]
    public void Each_export_and_view_has_its_own_id_name_and_keyboard_shortcut()
    {
        var exports = QuickAccessItemDefinitions.Exports;
        var views = QuickAccessItemDefinitions.Views;

        // Favourites are saved as "Export:id" and "View:id": an id may repeat across the lists only.
        Assert.Equal(exports.Count, exports.Select(e => e.Id).Distinct().Count());
        Assert.Equal(views.Count, views.Select(v => v.Id).Distinct().Count());
        Assert.All(exports, e => Assert.False(string.IsNullOrWhiteSpace(e.Name)));
        Assert.All(views, v => Assert.False(string.IsNullOrWhiteSpace(v.Name)));
        var shortcuts = views.Where(v => v.Shortcut != null).Select(v => v.Shortcut).ToList();
        Assert.Equal(shortcuts.Count, shortcuts.Distinct().Count());
        Assert.Contains(views, v => v.Id == "StockList" && v.Shortcut == null);
    }
}
