// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.Docking): only the members this tree calls.
// Plain containers: panes sit in tab controls, nothing docks or floats.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.Docking")]

namespace Telerik.Windows.Controls.Docking
{
    public enum DockState
    {
        DockedLeft,
        DockedBottom,
        DockedRight,
        DockedTop,
        FloatingDockable,
        FloatingOnly
    }

    public enum DockPosition
    {
        Center,
        Left,
        Top,
        Right,
        Bottom
    }

    public class StateChangeEventArgs : RoutedEventArgs
    {
        public StateChangeEventArgs(RoutedEvent routedEvent, object source, IEnumerable<RadPane> panes) : base(routedEvent, source)
        {
            Panes = panes;
        }

        public IEnumerable<RadPane> Panes { get; }
    }
}

namespace Telerik.Windows.Controls
{
    using Telerik.Windows.Controls.Docking;

    /// <summary>A dockable pane: a tab with a header and content.</summary>
    public partial class RadPane : TabItem
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(object), typeof(RadPane));

        public static readonly DependencyProperty CanUserCloseProperty =
            DependencyProperty.Register(nameof(CanUserClose), typeof(bool), typeof(RadPane), new PropertyMetadata(true));

        public static readonly DependencyProperty IsHiddenProperty =
            DependencyProperty.Register(nameof(IsHidden), typeof(bool), typeof(RadPane));

        public static readonly DependencyProperty IsPinnedProperty =
            DependencyProperty.Register(nameof(IsPinned), typeof(bool), typeof(RadPane), new PropertyMetadata(true));

        public object Title
        {
            get => GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public bool CanUserClose
        {
            get => (bool)GetValue(CanUserCloseProperty);
            set => SetValue(CanUserCloseProperty, value);
        }

        public bool IsHidden
        {
            get => (bool)GetValue(IsHiddenProperty);
            set => SetValue(IsHiddenProperty, value);
        }

        public bool IsPinned
        {
            get => (bool)GetValue(IsPinnedProperty);
            set => SetValue(IsPinnedProperty, value);
        }

        public RadPaneGroup PaneGroup => ItemsControl.ItemsControlFromItemContainer(this) as RadPaneGroup;

        public void RemoveFromParent() => PaneGroup?.Items.Remove(this);
    }

    public class RadDocumentPane : RadPane { }

    /// <summary>A group of panes shown as tabs.</summary>
    public partial class RadPaneGroup : TabControl
    {
        /// <summary>
        /// Position is ignored in this stub, so the pane always joins the group as another tab.
        /// Telerik instead docks it on the given side of the group, with Center adding it as a tab.
        /// </summary>
        public void AddItem(RadPane pane, DockPosition position) => Items.Add(pane);
    }

    /// <summary>A split area holding pane groups side by side.</summary>
    public partial class RadSplitContainer : ItemsControl
    {
        public static readonly DependencyProperty InitialPositionProperty =
            DependencyProperty.Register(nameof(InitialPosition), typeof(DockState), typeof(RadSplitContainer));

        public DockState InitialPosition
        {
            get => (DockState)GetValue(InitialPositionProperty);
            set => SetValue(InitialPositionProperty, value);
        }

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(RadSplitContainer), new PropertyMetadata(Orientation.Vertical));

        /// <summary>How the groups in the container are laid out next to each other.</summary>
        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }
    }

    /// <summary>The docking host: its items are split containers; DocumentHost holds the document area.</summary>
    public partial class RadDocking : ItemsControl
    {
        public static readonly DependencyProperty DocumentHostProperty =
            DependencyProperty.Register(nameof(DocumentHost), typeof(object), typeof(RadDocking));

        public static readonly DependencyProperty SerializationTagProperty =
            DependencyProperty.RegisterAttached("SerializationTag", typeof(string), typeof(RadDocking));

        public static string GetSerializationTag(DependencyObject element) => (string)element.GetValue(SerializationTagProperty);

        public static void SetSerializationTag(DependencyObject element, string value) => element.SetValue(SerializationTagProperty, value);

        public object DocumentHost
        {
            get => GetValue(DocumentHostProperty);
            set => SetValue(DocumentHostProperty, value);
        }

        /// <summary>
        /// Neither this event nor Close is raised anywhere in this stub. Telerik raises them when
        /// the user closes panes.
        /// </summary>
        public event EventHandler<StateChangeEventArgs> PreviewClose;

        public event EventHandler<StateChangeEventArgs> Close;

        /// <summary>Makes the windows of floating panes; nothing floats in this stand-in.</summary>
        public object FloatingWindowsFactory { get; set; }

        /// <summary>The model of the pane-selection list.</summary>
        public object SelectPanesViewModel { get; set; }

        /// <summary>The dialogs docking shows (pane lists, confirmations).</summary>
        public object DialogService { get; set; }
    }

    /// <summary>The standard docking dialogs.</summary>
    public class StandardDockingDialogService
    {
    }
}
