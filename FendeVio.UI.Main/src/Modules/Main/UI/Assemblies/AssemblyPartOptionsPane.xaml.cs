/*
 * A WPF user control for editing one selected assembly part. It exposes the part and a metric flag
 * as dependency properties so the XAML can bind them. Its two handlers select all text in a
 * Telerik watermark text box when the box is entered.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.UI.FramingSystems;

namespace FendeVio.Modules.Main.UI.Assemblies
{
	/// <summary>
	/// Interaction logic for AssemblyPartOptionsPane.xaml
	/// </summary>
	public partial class AssemblyPartOptionsPane : UserControl
	{
		/// <summary>
		/// Registered with null metadata, so the default value is null and there is no change
		/// callback.
		/// </summary>
		public static readonly DependencyProperty SelectedAssemblyPartProperty = DependencyProperty.Register(nameof(SelectedAssemblyPart), typeof(AssemblyPartViewModel), typeof(AssemblyPartOptionsPane), null);

		/// <summary>
		/// True if <see cref="SelectedAssemblyPart"/> is in metric
		/// </summary>
		public static readonly DependencyProperty IsMetricProperty = DependencyProperty.Register(nameof(IsMetric), typeof(bool), typeof(AssemblyPartOptionsPane));

		public AssemblyPartOptionsPane() => InitializeComponent();

		public AssemblyPartViewModel SelectedAssemblyPart
		{
			get => (AssemblyPartViewModel)GetValue(SelectedAssemblyPartProperty);
			set => SetValue(SelectedAssemblyPartProperty, value);
		}

		/// <summary>
		/// Gives outside code access to the quantity box declared in the XAML, for example to move
		/// focus into it.
		/// </summary>
		public TextBox QuantityInputBox => PART_QuantityInputBox;

		public bool IsMetric
		{
			get => (bool)GetValue(IsMetricProperty);
			set => SetValue(IsMetricProperty, value);
		}

		/// <summary>
		/// The sender is checked by type, so this handler does nothing if it is attached to any
		/// other control.
		/// </summary>
		private void RadWatermarkTextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			if (sender is RadWatermarkTextBox rwtb)
			{
				rwtb.SelectAll();
			}
		}

		/// <summary>
		/// Handling mouse capture as well as focus means the text ends up selected whether the box
		/// is entered by keyboard or by a click.
		/// </summary>
		private void RadWatermarkTextBox_GotMouseCapture(object sender, MouseEventArgs e)
		{
			if (sender is RadWatermarkTextBox rwtb)
			{
				rwtb.SelectAll();
			}
		}
	}
}
