using FendeVio.Services;
using FendeVio.Services.Settings;
using FendeVio.UIFramework.Dialogs;
using Xunit;

namespace Estimating.Tests.UIFramework;

public class DialogLayoutStoreTests
{
    // The store as the v15 composition root binds it: DialogLayoutStore over FormSettingsService
    // over FileService (FormPositions.json under %appdata%, which off Windows is a file beside the tests).
    [Fact]
    public void ADialogsLayoutIsKeptUnderItsNameAndAnUnsavedDialogHasNone()
    {
        var settings = new FormSettingsService(new FileService());
        var store = new DialogLayoutStore(settings);
        try
        {
            store.Save(new DialogLayout { Width = 640, Height = 480, Left = 20, Top = 30 }, "JobsView");
            store.Save(new DialogLayout { Width = 300, Height = 200, Left = 5, Top = 6 }, "PartsListView");

            var layout = store.Load("JobsView");

            Assert.Equal(new[] { 640.0, 480, 20, 30 }, new[] { layout.Width, layout.Height, layout.Left, layout.Top });
            Assert.Equal(300, store.Load("PartsListView").Width);
            Assert.Null(store.Load("NewJobView"));
        }
        finally
        {
            settings.ClearAllFormPositions();
        }
    }
}
