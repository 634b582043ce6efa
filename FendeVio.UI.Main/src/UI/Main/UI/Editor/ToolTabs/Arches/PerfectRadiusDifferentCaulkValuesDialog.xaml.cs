/*
 * Shows a two-choice prompt inside a host window. One button sets the elevation caulk on top and
 * sides to a given maximum, the other sets it to zero. Either click records the choice in Result
 * and closes the window, so the caller reads Result after the window closes.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Arches;
/// <summary>
/// Simple UserControl implementation of a MessageBox.
/// </summary>
public partial class PerfectRadiusDifferentCaulkValuesDialog : UserControl {

	#region -- Constructors --

	public PerfectRadiusDifferentCaulkValuesDialog() {
		this.InitializeComponent();

	}//PerfectRadiusDifferentCaulkValuesDialog

	/// <summary>
	/// The captions show maxCaulk, and the window passed here is the one that either button closes.
	/// </summary>
	public PerfectRadiusDifferentCaulkValuesDialog(Window window, double maxCaulk) {
		this.InitializeComponent();
		_window = window;
		Confirm_Button.Content = $"Set Elevation Caulk Top and Sides to {maxCaulk}";
		Alternate_Button.Content = $"Set Elevation Caulk Top and Sides to 0";
	}//PerfectRadiusDifferentCaulkValuesDialog

	#endregion -- Constructors --

	#region -- Properties --

	public string Title { get; private set; }
	public string Message { get; private set; }
	public string SectionTitle { get; private set; }
	public string PrimaryOptionDescription { get; private set; }
	public bool AlternateOptionExists { get; private set; }
	public string AlternateOptionDescription { get; private set; }
	public bool ShowIcon { get; private set; }
	/// <summary>
	/// True for the maximum caulk, false for zero; it stays null if the window closes without a
	/// button click.
	/// </summary>
	public PerfectRadiusDifferentCaulkValuesDialogReturn Result { get; private set; }
	private Window _window { get; set; }
	#endregion -- Properties --

	#region -- Methods --

	private void Confirm_Click(object sender, RoutedEventArgs e) {
		Result = new PerfectRadiusDifferentCaulkValuesDialogReturn(true);
		this._window.Close();
	}//Confirm_Click

	private void Alternate_Click(object sender, RoutedEventArgs e) {
		Result = new PerfectRadiusDifferentCaulkValuesDialogReturn(false);
		this._window.Close();
	}//Alternate_Click

	#endregion -- Methods --
}//PerfectRadiusDifferentCaulkValuesDialog
