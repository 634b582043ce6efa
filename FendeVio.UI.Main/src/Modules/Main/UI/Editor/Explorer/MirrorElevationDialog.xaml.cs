/*
 * Shows a modal dialog for editing a mirrored elevation's mark and description and choosing
 * whether to flip door handing. Show builds a themed window, places this control in it and blocks
 * in ShowDialog. Confirm stores the edits in Result before closing. Cancel, or closing the window
 * any other way, leaves Result null. An optional validation message appears in a banner when the
 * dialog opens.
 */
using System.Windows;
using System.Windows.Controls;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.Controls;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
	/// <summary>
	/// Result of <see cref="MirrorElevationDialog"/> — holds the user-edited mark and description.
	/// </summary>
	public class MirrorElevationDialogResult
	{
		public string Mark        { get; set; } = string.Empty;
		public string Description { get; set; }
		public bool   FlipDoorHanding { get; set; }
	}

	/// <summary>
	/// Themed modal that lets the user edit the mark and description of a mirrored elevation,
	/// hosted in a <see cref="ThemedDialogWindow"/>.
	/// </summary>
	public partial class MirrorElevationDialog : UserControl
	{
		private readonly Window _window;

		public MirrorElevationDialogResult Result { get; private set; }

		public MirrorElevationDialog(Window window, string mark, string description, bool canFlipDoorHanding, bool flipDoorHanding, string validationErrorMessage)
		{
			InitializeComponent();
			_window                                = window;
			MarkTextBox.Text                       = mark;
			DescriptionTextBox.Text                = description ?? string.Empty;
			FlipHandingCheckBox.IsEnabled          = canFlipDoorHanding;
			// Checked only when flipping is allowed, so a requested flip is dropped when
			// canFlipDoorHanding is false.
			FlipHandingCheckBox.IsChecked          = canFlipDoorHanding && flipDoorHanding;

			if (!string.IsNullOrEmpty(validationErrorMessage))
			{
				ValidationText.Text		= validationErrorMessage;
				ValidationBorder.Visibility = Visibility.Visible;
			}
		}

		public static MirrorElevationDialogResult Show(string mark, string description, bool canFlipDoorHanding, bool flipDoorHanding, string validationErrorMessage)
		{
			var window  = ThemedDialogWindow.Create("Mirror Elevation", 600, 300);
			var content = new MirrorElevationDialog(window, mark, description, canFlipDoorHanding, flipDoorHanding, validationErrorMessage);
			ThemedDialogWindow.SetDialogContent(window, content);
			window.ShowDialog();
			// Null unless Confirm was clicked.
			return content.Result;
		}

		private void Confirm_Click(object sender, RoutedEventArgs e)
		{
			// IsChecked is a nullable bool, and only an explicit true counts as flipping.
			Result = new MirrorElevationDialogResult
			{
				Mark          = MarkTextBox.Text,
				Description   = DescriptionTextBox.Text,
				FlipDoorHanding = FlipHandingCheckBox.IsChecked == true
			};
			_window.Close();
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Result = null;
			_window.Close();
		}
	}
}
