/*
 * Code-behind for a settings user control that only loads its XAML layout in the constructor.
 */
using System.Windows.Controls;
using FendeVio.Entities;

namespace FendeVio.Controls.FinalParts
{
    /// <summary>
    /// Interaction logic for FinalPartsSettings.xaml
    /// </summary>
    public partial class FinalPartsSettings : UserControl
    {
        public FinalPartsSettings()
        {
            InitializeComponent();
        }
    }
}
