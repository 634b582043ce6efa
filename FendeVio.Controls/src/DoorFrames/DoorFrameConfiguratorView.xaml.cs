/*
 * Code-behind for the door frame configurator user control, whose constructor runs
 * InitializeComponent to build the elements declared in the matching XAML file.
 */
using GalaSoft.MvvmLight.Helpers;

using Microsoft.Xaml.Behaviors;

using Telerik.Windows.Controls;

using FendeVio.Controls;
using FendeVio.Controls.Common;
using FendeVio.Entities;

using FendeVio.UIFramework.Dialogs;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;


namespace FendeVio.Controls.DoorFrames
{
    /// <summary>
    /// Interaction logic for DoorFrameConfiguratorView.xaml
    /// </summary>
    public partial class DoorFrameConfiguratorView : UserControl
    {
        public DoorFrameConfiguratorView()
        {
            Microsoft.Xaml.Behaviors.EventTrigger eventTrigger = new Microsoft.Xaml.Behaviors.EventTrigger();
            // Named XAML elements are usable only after this call.
            InitializeComponent();
        }

    }
}
