/*
 * Implements ICoverPageDesignerProxy by forwarding Refresh and ReloadEntities directly to the
 * CoverPageView passed to the constructor.
 */
namespace FendeVio.UI.Main.UI.CoverPage;

public class CoverPageDesignerProxy : ICoverPageDesignerProxy
{
    private readonly CoverPageView _coverPageView;

    public CoverPageDesignerProxy(CoverPageView coverPageView)
    {
        _coverPageView = coverPageView;
    }

    public void Refresh()
    {
        _coverPageView.RefreshCoverPage();
    }

    public void ReloadEntities()
    {
        _coverPageView.ReloadEntities();
    }
}
