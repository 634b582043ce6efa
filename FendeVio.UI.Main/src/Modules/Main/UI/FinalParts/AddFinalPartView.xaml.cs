/*
 * A WPF user control whose constructor only loads its XAML layout; it has no other code-behind
 * logic.
 */
using System.Windows.Controls;

using Prism.Events;
using Prism.Regions;

using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;

namespace FendeVio.Modules.Main.UI.FinalParts
{
	/// <summary>
	/// Interaction logic for AddFinalPartView.xaml
	/// </summary>
	public partial class AddFinalPartView : UserControl
	{
		public AddFinalPartView()
		{
			InitializeComponent();
		}
	}
}
