using Telerik.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
	/// <summary>
	/// ViewModel for RadMenu items in the context menu
	/// </summary>
	public class MenuItemViewModel : RadMenuItem
	{
		public MenuItemViewModel() { }

		/// <summary>
		/// Sets only the local Text and Command properties; no Header or icon is assigned here.
		/// </summary>
		public MenuItemViewModel(string text, System.Windows.Input.ICommand command)
		{
			Text = text;
			Command = command;
		}

		/// <summary>
		/// The menu item text to display
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// The icon to display.
		/// </summary>
		public string Icon { get; set; }

		/// <summary>
		/// The command that is executed when the item is clicked.
		/// </summary>
		public System.Windows.Input.ICommand Command { get; set; }

		/// <summary>
		/// Only stored here; nothing in this class turns the item into a separator.
		/// </summary>
		public bool IsSeparator { get; set; }
	}
}
