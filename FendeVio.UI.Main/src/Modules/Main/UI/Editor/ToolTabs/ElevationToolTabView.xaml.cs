/*
 * Code-behind for the elevation tool tab. When ElevationOpenedEvent is published, it moves focus
 * to the quantity box and raises a flag. The flag is cleared the next time the view model reports
 * an Elevation change. The constructor casts the DataContext created by InitializeComponent to
 * ElevationToolTabViewModel, and the cast throws if it is of any other type.
 */
using Microsoft.Extensions.Logging;
using Prism.Events;
using System.Windows.Controls;
using System;
using System.Windows;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.Explorer;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs;

public partial class ElevationToolTabView : UserControl
{
    /// <summary>
    /// True from the moment an elevation is opened until the view model next raises a change of its
    /// Elevation property.
    /// </summary>
    private bool _switchingElevationContext;

    public ElevationToolTabView(IEventAggregator eventAggregator)
    {
        InitializeComponent();
        eventAggregator.GetEvent<ElevationOpenedEvent>().Subscribe(SetQuantityFocus);

        ((ElevationToolTabViewModel)DataContext).PropertyChanged += ViewModel_PropertyChanged;
    }

    private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_switchingElevationContext && e.PropertyName == nameof(ElevationToolTabViewModel.Elevation))
        {
            _switchingElevationContext = false;
        }
    }

    private void SetQuantityFocus(ElevationWrapper obj)
    {
        _switchingElevationContext = true;
        // Focus is given to the quantity box whenever an elevation is opened; the payload itself
        // is not used.
        quantityBox.Focus();
    }
}
