using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using FendeVio.Controls.Common;
using FendeVio.UIFramework;

namespace FendeVio.Controls.FramingSystems
{
	/// <summary>
	/// Interaction logic for ComponentQuickView.xaml
	/// </summary>
	public partial class ComponentQuickView : UserControl
	{
		public ComponentQuickView()
		{
			this.InitializeComponent();
		}


		#region Dependency Properties

		public static readonly DependencyProperty HeaderProperty =
										DependencyProperty.Register("Header", typeof(string), typeof(ComponentQuickView), new PropertyMetadata("Head"));

		#endregion  // Dependency Properties


		#region Properties
		public string Header {
			get => (string)GetValue(HeaderProperty);
			set => SetValue(HeaderProperty, value);
		}
        #endregion  // Properties


        #region Methods
        /// <summary>
        /// The suggestion list is only attached while the box has focus, taken from the nearest
        /// ancestor whose data context is a ConfiguratorBase.
        /// </summary>
        private void TheTextBox_GotFocus(object sender, RoutedEventArgs e) {

			var box = e.Source as AutoSuggestBox;
			if (box!=null && box.AutoSuggestionList == null) {
				var parent = FindAncestorContext<ConfiguratorBase>(box);

				// Workaround to fix an issue in the telerik autocomplete
				// box where the autosuggest is broken if you set the ItemsSource
				// to null and back.

				// The fix is to pre-capture the items and set them back here
				// as a simple list object to work around the problem.
				box.AutoSuggestionList = parent.Parts;
			}


		}

		/// <summary>
		/// Detaches the suggestion list and rebuilds the row text so it shows the normalized form
		/// of what was typed.
		/// </summary>
		private void TheTextBox_LostFocus(object sender, RoutedEventArgs e) {
			
			var box = e.Source as AutoSuggestBox;
			if (box != null) {
				box.AutoSuggestionList = null;
			}

			var prc = (ComponentPartViewModel)box.DataContext;
			prc.RefreshInputText(raisePropertyChanged: true);
		}

		/// <summary>
		/// Walks up the visual tree, starting with the parent, and returns the first data context
		/// of type T, or null when none is found.
		/// </summary>
		private static T FindAncestorContext<T>(DependencyObject dependencyObject) where T : class
		{
			var target = dependencyObject;
			do
			{
				target = VisualTreeHelper.GetParent(target);
				var element = target as FrameworkElement;
				if (element != null)
				{
					var dataContext = element.DataContext;
					if (dataContext != null && dataContext is T)
					{
						return (T)dataContext;
					}
				}
			}
			while (target != null);
			return default(T);
		}

		private static T FindAncestor<T>(DependencyObject dependencyObject) where T : class
		{
			var target = dependencyObject;
			do
			{
				target = VisualTreeHelper.GetParent(target);
			}
			while (target != null && !(target is T));
			return target as T;
		}


        #endregion   // Methods

    }

}
