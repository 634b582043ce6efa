/*
 * Code-behind for the leaf properties panel, whose constructor only loads its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.UI.Common.Prism;
using Telerik.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Entrances.Uber;

public partial class LeafPropertiesPanel
{
    public LeafPropertiesPanel()
    {
        InitializeComponent();
    }
}
