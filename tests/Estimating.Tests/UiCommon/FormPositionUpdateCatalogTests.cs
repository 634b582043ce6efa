using FendeVio.UI.Common.Settings;
using Xunit;

namespace Estimating.Tests.UiCommon;

/// <summary>
/// Window placement bookkeeping: the compiled-in list of resets that a window's remembered size and
/// position must take once (keyed by the view name the window navigation service saves under).
/// </summary>
public class FormPositionUpdateCatalogTests
{
    [Fact]
    public void FindsTheLatestResetForAWindowWhateverTheCase()
    {
        var catalog = new FormPositionUpdateCatalog();

        var update = catalog.GetLatestFor("newelevationview");
        Assert.NotNull(update);
        Assert.Equal(FormPositionUpdateMode.ResetSize, update.Mode);
        Assert.Equal(1, catalog.GetLatestVersionFor("LabelMenu"));

        Assert.Null(catalog.GetLatestFor("EditorView"));
        Assert.Null(catalog.GetLatestVersionFor(" "));
        Assert.Null(catalog.GetLatestFor(null));
    }
}
