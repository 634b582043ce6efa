/*
 * Loads the grid's saved layout on the grid's first Loaded event and saves it when the view
 * unloads, both under one fixed name through a GridLayoutService. Other handlers focus the text
 * box of an unnamed ruleset, commit a pending row edit from a LaborRule row's delete button, and
 * seed new grid rows.
 */
using System.Windows;

using CalvaVex.MVVM.IO;

using Prism.Ioc;

using Telerik.Windows.Controls.GridView;

using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Labor
{
	public partial class JobLaborRulesetEditView
	{
		private const string LayoutFile = "LaborLineItemsGrid";

		private readonly GridLayoutService _gridLayoutService;
		/// <summary>
		/// Set on the first grid load so that later Loaded events, which WPF raises again when an
		/// element re-enters the tree, don't reload the layout.
		/// </summary>
		private bool _isGridLoaded;

		/// <summary>
		/// Parameterless constructor for XAML, which resolves both services from the Prism
		/// container.
		/// </summary>
		public JobLaborRulesetEditView()
			: this(
				ContainerLocator.Container.Resolve<IFileService>(),
				ContainerLocator.Container.Resolve<IErrorLogger>())
		{
		}

		public JobLaborRulesetEditView(
			IFileService fileService,
			IErrorLogger errorLogger)
		{
			InitializeComponent();
			_gridLayoutService = new GridLayoutService(fileService, errorLogger);

			Unloaded += OnViewUnloaded;
		}

		private void OnGridLoaded(object sender, RoutedEventArgs e)
		{
			if (_isGridLoaded)
				return;

			_isGridLoaded = true;
			_gridLayoutService.LoadLayoutFor(RadGridView, LayoutFile);
		}

		private void OnViewUnloaded(object sender, RoutedEventArgs e)
		{
			_gridLayoutService.SaveLayoutFor(RadGridView, LayoutFile);
		}

		private void TextBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue is LaborRulesetViewModel vm && sender is System.Windows.Controls.TextBox tb)
			{
				// Focus only while the bound ruleset has no name yet.
				if (vm.Name == null)
					tb.Focus();
			}
		}

		private void DeleteButton_Click(object sender, RoutedEventArgs e)
		{
			var item = (sender as FrameworkElement)?.DataContext;

			if (item is not LaborRule)
				return;

			RadGridView.RowInEditMode?.CommitEdit();
		}

		private void RadGridView_AddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
		{
			// New rows start blank, with no values and the first category and application.
			e.NewObject = new LaborRule(null, default, default, null);
		}
	}
}
