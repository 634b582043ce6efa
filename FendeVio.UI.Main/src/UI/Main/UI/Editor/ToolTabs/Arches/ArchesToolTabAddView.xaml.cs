/*
 * Code-behind for the arch add tool tab that relays control events to an ArchesToolTabAddViewModel
 * taken from DataContext. Radio button checks set the view model's IsInRadiusMode and ArchType.
 * Leaving a measurement box asks the view model to recompute the radius. Loaded handlers set the
 * radio buttons' initial state. Hovering the panel shows a limitation note when corner arches
 * aren't allowed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FendeVio.Models.Commands;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Arches
{
	/// <summary>
	/// Interaction logic for ArchesToolTabAddView.xaml
	/// </summary>
	public partial class ArchesToolTabAddView : UserControl
	{
		public ArchesToolTabAddView()
		{
			InitializeComponent();
		}

		private void MeasurementTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			// DataContext must already be an ArchesToolTabAddViewModel when these handlers fire,
			// or the cast throws.
			var viewmodel = (ArchesToolTabAddViewModel)this.DataContext;
			// The radius is recomputed on focus loss only while BehaviorUpdateEvent is false.
			if (!viewmodel.BehaviorUpdateEvent)
			{
				viewmodel.UpdateRadius();
			}
		}

		private void RadioButton_Checked(object sender, RoutedEventArgs e)
		{
			if (sender is RadioButton radioButton)
			{
				if (radioButton == RadiusModeRadioButton)
				{
					((ArchesToolTabAddViewModel)this.DataContext).IsInRadiusMode = true;
				}
				else if (radioButton == ArcHeightModeRadioButton)
				{
					((ArchesToolTabAddViewModel)this.DataContext).IsInRadiusMode = false;
				}
			}
		}

		private void ArcHeightModeRadioButton_Loaded(object sender, RoutedEventArgs e)
		{
			// Selects whichever mode button matches the view model's current IsInRadiusMode.
			if (((ArchesToolTabAddViewModel)this.DataContext).IsInRadiusMode)
			{
				RadiusModeRadioButton.IsChecked = true;
			}
			else
			{
				ArcHeightModeRadioButton.IsChecked = true;
			}
		}

		private void RadiusOriginRadioButton_Checked(object sender, RoutedEventArgs e)
		{
			if (sender is RadioButton radioButton)
			{
				var viewmodel = (ArchesToolTabAddViewModel)this.DataContext;
				if (radioButton == CenterRadioButton)
				{
					viewmodel.ArchType = ArchType.Center;
				}
				else if (radioButton == LeftRadioButton)
				{
					viewmodel.ArchType = ArchType.LeftCornerRadius;
				}
				else if (radioButton == RightRadioButton)
				{
					viewmodel.ArchType = ArchType.RightCornerRadius;
				}
			}
		}

		private void RadiusModeRadioButton_Loaded(object sender, RoutedEventArgs e)
		{
			if (sender is RadioButton radioButton)
			{
				var viewmodel = (ArchesToolTabAddViewModel)this.DataContext;
				// Center is checked on every load, whatever ArchType the view model already holds.
				CenterRadioButton.IsChecked = true;
			}
		}

		private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
		{
			ArchesToolTabAddViewModel viewModel = (ArchesToolTabAddViewModel)this.DataContext;

			// The note shows only when IsCornerArchEligible is false; MouseLeave collapses it
			// under the same condition.
			if (!viewModel.IsCornerArchEligible)
			{
				LimitedCornerArchTextBlock.Visibility = Visibility.Visible;
			}
		}

		private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
		{
			ArchesToolTabAddViewModel viewModel = (ArchesToolTabAddViewModel)this.DataContext;

			if (!viewModel.IsCornerArchEligible)
			{
				LimitedCornerArchTextBlock.Visibility = Visibility.Collapsed;
			}
		}
	}
}
