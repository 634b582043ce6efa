/*
 * Holds one optional XML string for the editor's dock layout, null until set.
 */
namespace FendeVio.Models
{
    public class DockLayoutSettings : MongoModel
    {
        public DockLayoutSettings()
        {
            EditorDockLayoutXml = null;
        }

        public string? EditorDockLayoutXml { get; set; }
    }
}
