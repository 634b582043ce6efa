/*
 * User control that exposes a lineal component, a parts list and a header as dependency properties
 * for XAML binding. After a part selection changes, the handler keeps a single blank row at the
 * end of the component's Parts collection. It adds a row when the last one gains a part number and
 * trims rows while the second-to-last is blank.
 */
using FendeVio.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.LinealComponents
{
    public partial class LinealComponentControl : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// The selection handler reads this property, so it must be bound before any selection
        /// change.
        /// </summary>
        public static readonly DependencyProperty LinealComponentProperty = DependencyProperty.Register("LinealComponent", typeof(LinealComponentViewModel), typeof(LinealComponentControl), new PropertyMetadata(null));

        public static readonly DependencyProperty PartsListProperty = DependencyProperty.Register("PartsList", typeof(IEnumerable<Part>), typeof(LinealComponentControl), new PropertyMetadata(null));

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(LinealComponentControl), new PropertyMetadata(null));

        #endregion

        #region Constructor

        public LinealComponentControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        public LinealComponentViewModel LinealComponent
        {
            get { return (LinealComponentViewModel)GetValue(LinealComponentProperty); }
            set { SetValue(LinealComponentProperty, value); }
        }

        public IEnumerable<Part> PartsList
        {
            get { return (IEnumerable<Part>)GetValue(PartsListProperty); }
            set { SetValue(PartsListProperty, value); }
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        #endregion

        #region Event Handlers

        private void PartAutoCompleteBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Example: rows [A, B] with B just filled become [A, B, blank].
            if (LinealComponent.Parts.Count > 0 && LinealComponent.Parts.Last().PartNumber != null)
            {
                LinealComponent.Parts.Add(new LinealComponentPartViewModel());
            }

            // Example: clearing A in [A, blank] leaves [blank, blank]; the loop removes the last
            // row and stops at one row. It also stops as soon as the second-to-last row has a
            // number.
            while (LinealComponent.Parts.Count > 1 && LinealComponent.Parts[LinealComponent.Parts.Count - 2].PartNumber == null)
            {
                LinealComponent.Parts.RemoveAt(LinealComponent.Parts.Count - 1);
            }
        }

        #endregion
    }
}
