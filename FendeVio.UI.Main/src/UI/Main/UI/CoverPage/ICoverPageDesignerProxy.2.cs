/*
 * Declares two calls on the cover page designer: refresh and reload entities.
 */
namespace FendeVio.UI.Main.UI.CoverPage
{
    public interface ICoverPageDesignerProxy
    {
        void Refresh();
        void ReloadEntities();
    }
}
