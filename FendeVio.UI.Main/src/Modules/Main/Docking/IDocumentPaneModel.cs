/*
 * Declares a settable title plus Opening and Closed hooks for document panes.
 */
namespace FendeVio.Modules.Main.Docking
{
    public interface IDocumentPaneModel
    {
        string Title { get; set; }

        void Closed();

        void Opening();
    }
}
