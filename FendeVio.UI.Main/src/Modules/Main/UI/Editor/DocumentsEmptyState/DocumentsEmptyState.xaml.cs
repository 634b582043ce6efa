/*
 * Forwards the view's visibility changes to its view model, when the DataContext is one, so the
 * job list reloads each time the view becomes visible.
 */
using System.Windows;

namespace FendeVio.Modules.Main.UI.Editor.DocumentsEmptyState
{
	/// <summary>
	/// Interaction logic for DocumentsEmptyStateView.xaml
	/// </summary>
	public partial class DocumentsEmptyStateView
	{
		public DocumentsEmptyStateView()
		{
			InitializeComponent();
		}

		private void DocumentsEmptyStateView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (DataContext is DocumentsEmptyStateViewModel viewModel)
			{
				viewModel.OnVisibilityChanged(IsVisible);
			}
		}
	}
}
