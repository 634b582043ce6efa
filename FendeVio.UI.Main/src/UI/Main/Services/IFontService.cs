using System.Collections.Generic;

namespace FendeVio.UI.Main.Services;
/// <summary>
/// Central registry of the .shx fonts app code draws cut-list drawings with. Resolves a font name to its
/// absolute path under the folder Windows installs upward from the startup executable (where fonts.reg lands
/// them, as Fonts\&lt;name&gt;.shx).
/// </summary>
public interface IFontService
{
	/// <summary>Absolute path to the Fonts folder Windows installs them into, under the startup executable folder.</summary>
	string FontsDirectory { get; }

	/// <summary>The app-wide font list — every .shx under the folder, descriptions read from each file's own metadata block.</summary>
	IReadOnlyList<ShxFont> AvailableFonts { get; }

	/// <summary>True when fontName has a matching .shx installed in the Windows Fonts folder; fontPath is its absolute path, or empty when false.</summary>
	bool TryGetFontPath(string fontName, out string fontPath);
}
