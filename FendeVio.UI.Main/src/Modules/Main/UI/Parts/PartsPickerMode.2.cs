/*
 * Lists three parts picker modes: catalog picker, catalog viewer and job parts viewer.
 */
namespace FendeVio.Modules.Main.UI.Parts;

public enum PartsPickerMode
{
    CatalogPicker,
    CatalogViewer,
    JobPartsViewer,
}
