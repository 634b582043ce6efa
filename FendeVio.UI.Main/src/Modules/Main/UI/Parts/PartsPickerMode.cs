/*
 * Parts picker modes: picking from or viewing the catalog, or viewing job parts.
 */
namespace FendeVio.Modules.Main.UI.Parts {
	public enum PartsPickerMode
	{
		CatalogPicker,
		CatalogViewer,
		JobPartsViewer
	}
}
