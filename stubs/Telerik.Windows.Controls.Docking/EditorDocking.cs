// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls.Docking): only the members the editor's docking
// (EditorView, its panes factory and region adapter) calls. No docking engine: panes sit in the named
// groups as tabs, nothing floats, the compass and tool windows are never shown.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace Telerik.Windows.Controls.Docking
{
    /// <summary>An element of the docking's split layout: a split container or a pane group.</summary>
    public interface ISplitItem
    {
        FrameworkElement Control { get; }
    }

    /// <summary>Makes and places the panes of the items in RadDocking.PanesSource.</summary>
    public class DockingPanesFactory
    {
        protected internal virtual RadPane CreatePaneForItem(object item)
        {
            return item as RadPane ?? new RadPane { Content = item, DataContext = item };
        }

        /// <summary>By default a pane goes into the document area.</summary>
        protected internal virtual void AddPane(RadDocking radDocking, RadPane pane)
        {
            radDocking.DocumentsGroup.Items.Add(pane);
        }

        protected internal virtual void RemovePane(RadPane pane)
        {
            pane.RemoveFromParent();
        }
    }

    /// <summary>Creates the split containers and groups the docking adds at run time.</summary>
    public class GeneratedItemsFactory
    {
        public virtual RadSplitContainer CreateSplitContainer() => new RadSplitContainer();

        public virtual RadPaneGroup CreatePaneGroup() => new RadPaneGroup();
    }

    /// <summary>The area of the docking that holds the document panes.</summary>
    public class DocumentHost : ContentControl
    {
    }

    /// <summary>The window of a floating pane.</summary>
    public class ToolWindow : ContentControl
    {
    }

    /// <summary>The docking compass shown while a pane is dragged.</summary>
    public class Compass : Control
    {
        public bool IsLeftIndicatorVisible { get; set; } = true;
        public bool IsTopIndicatorVisible { get; set; } = true;
        public bool IsRightIndicatorVisible { get; set; } = true;
        public bool IsBottomIndicatorVisible { get; set; } = true;
        public bool IsCenterIndicatorVisible { get; set; } = true;
    }

    public class ElementCreatedEventArgs : EventArgs
    {
        public ElementCreatedEventArgs(DependencyObject sourceElement, DependencyObject createdElement)
        {
            SourceElement = sourceElement;
            CreatedElement = createdElement;
        }

        public DependencyObject SourceElement { get; }
        public DependencyObject CreatedElement { get; }
    }

    public class PreviewShowCompassEventArgs : EventArgs
    {
        public PreviewShowCompassEventArgs(RadPaneGroup targetGroup, Compass compass)
        {
            TargetGroup = targetGroup;
            Compass = compass;
        }

        public RadPaneGroup TargetGroup { get; }
        public Compass Compass { get; }
    }

    public class ActivePangeChangedEventArgs : EventArgs
    {
        public ActivePangeChangedEventArgs(RadPane oldPane, RadPane newPane)
        {
            OldPane = oldPane;
            NewPane = newPane;
        }

        public RadPane OldPane { get; }
        public RadPane NewPane { get; }
    }

    public static class DockingLogicalTreeHelper
    {
        /// <summary>The docking an element sits in (logical parents first, then visual ones); null if none.</summary>
        public static RadDocking GetParentDocking(DependencyObject element)
        {
            var current = element;
            while (current != null && current is not RadDocking)
            {
                current = LogicalTreeHelper.GetParent(current)
                          ?? (current is Visual ? VisualTreeHelper.GetParent(current) : null);
            }
            return current as RadDocking;
        }
    }
}

namespace Telerik.Windows.Controls
{
    using Telerik.Windows.Controls.Docking;

    public partial class RadPane
    {
        public bool CanFloat { get; set; } = true;

        public bool CanUserPin { get; set; } = true;

        public bool CanDockInDocumentHost { get; set; } = true;

        public DataTemplate ContextMenuTemplate { get; set; }

        /// <summary>Whether this is its docking's active pane; setting it true makes it so.</summary>
        public bool IsActive
        {
            get => ReferenceEquals(DockingLogicalTreeHelper.GetParentDocking(this)?.ActivePane, this);
            set
            {
                if (value && DockingLogicalTreeHelper.GetParentDocking(this) is RadDocking docking)
                {
                    docking.ActivePane = this;
                }
            }
        }

        /// <summary>Nothing floats in this stand-in: the pane stays in its group.</summary>
        public void MakeFloatingDockable()
        {
        }

        /// <summary>Nothing floats in this stand-in: the pane stays in its group.</summary>
        public void MakeFloatingOnly()
        {
        }
    }

    public partial class RadPaneGroup : ISplitItem
    {
        public FrameworkElement Control => this;

        /// <summary>The selected tab becomes the docking's active pane.</summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem is RadPane pane && DockingLogicalTreeHelper.GetParentDocking(this) is RadDocking docking)
            {
                docking.ActivePane = pane;
            }
        }
    }

    public partial class RadSplitContainer : ISplitItem
    {
        public FrameworkElement Control => this;
    }

    public partial class RadDocking
    {
        private IEnumerable _panesSource;
        private RadPaneGroup _documentsGroup;
        private RadPane _activePane;

        public DockingPanesFactory DockingPanesFactory { get; set; } = new DockingPanesFactory();

        public GeneratedItemsFactory GeneratedItemsFactory { get; set; } = new GeneratedItemsFactory();

        public event EventHandler<RadRoutedEventArgs> PaneStateChange;

        public event EventHandler<ActivePangeChangedEventArgs> ActivePaneChanged;

        public event EventHandler<PreviewShowCompassEventArgs> PreviewShowCompass;

        public event EventHandler<ElementCreatedEventArgs> ToolWindowCreated;

        /// <summary>The split containers and pane groups of the docking, at any depth.</summary>
        public IEnumerable<ISplitItem> SplitItems => SplitItemsOf(Items);

        public IEnumerable<RadPane> Panes =>
            SplitItems.OfType<RadPaneGroup>().SelectMany(g => g.Items.OfType<RadPane>()).ToList();

        public RadPane ActivePane
        {
            get => _activePane;
            set
            {
                if (ReferenceEquals(_activePane, value))
                {
                    return;
                }
                var old = _activePane;
                _activePane = value;
                if (value != null)
                {
                    value.IsSelected = true;
                }
                ActivePaneChanged?.Invoke(this, new ActivePangeChangedEventArgs(old, value));
            }
        }

        /// <summary>Items of this source become panes through DockingPanesFactory, and leave with them.</summary>
        public IEnumerable PanesSource
        {
            get => _panesSource;
            set
            {
                if (_panesSource is INotifyCollectionChanged oldSource)
                {
                    oldSource.CollectionChanged -= PanesSource_CollectionChanged;
                }
                _panesSource = value;
                if (value == null)
                {
                    return;
                }
                foreach (var item in value.Cast<object>().ToList())
                {
                    AddPaneForItem(item);
                }
                if (value is INotifyCollectionChanged newSource)
                {
                    newSource.CollectionChanged += PanesSource_CollectionChanged;
                }
            }
        }

        /// <summary>The group document panes go into; made on first use.</summary>
        internal RadPaneGroup DocumentsGroup
        {
            get
            {
                if (_documentsGroup == null)
                {
                    var container = GeneratedItemsFactory.CreateSplitContainer();
                    _documentsGroup = GeneratedItemsFactory.CreatePaneGroup();
                    container.Items.Add(_documentsGroup);
                    Items.Add(container);
                }
                return _documentsGroup;
            }
        }

        /// <summary>Writes each pane's serialization tag (or header) and whether it is hidden.</summary>
        public void SaveLayout(Stream destination)
        {
            var root = new XElement("RadDocking",
                SplitItems.OfType<RadPaneGroup>().Select(g => new XElement("RadPaneGroup",
                    new XAttribute("Name", g.Name ?? string.Empty),
                    new XElement("Items", g.Items.OfType<RadPane>().Select(p => new XElement(
                        p is RadDocumentPane ? "RadDocumentPane" : "RadPane",
                        new XAttribute("SerializationTag", TagOf(p)),
                        new XAttribute("IsHidden", p.IsHidden)))))));
            root.Save(destination);
        }

        /// <summary>Applies a saved layout: panes found by their tag take the saved hidden state.</summary>
        public void LoadLayout(Stream source)
        {
            var document = XDocument.Load(source);
            var panes = Panes.ToList();
            foreach (var element in document.Descendants().Where(e => e.Name.LocalName == "RadPane"))
            {
                var tag = (string)element.Attribute("SerializationTag");
                var pane = panes.FirstOrDefault(p => TagOf(p) == tag);
                if (pane != null && bool.TryParse((string)element.Attribute("IsHidden"), out var hidden))
                {
                    pane.IsHidden = hidden;
                }
            }
        }

        private static string TagOf(RadPane pane) => GetSerializationTag(pane) ?? pane.Header?.ToString() ?? string.Empty;

        private static IEnumerable<ISplitItem> SplitItemsOf(IEnumerable items)
        {
            foreach (var item in items)
            {
                if (item is ISplitItem splitItem)
                {
                    yield return splitItem;
                }
                if (item is RadSplitContainer container)
                {
                    foreach (var inner in SplitItemsOf(container.Items))
                    {
                        yield return inner;
                    }
                }
            }
        }

        private void AddPaneForItem(object item)
        {
            var pane = DockingPanesFactory.CreatePaneForItem(item);
            DockingPanesFactory.AddPane(this, pane);
            PaneStateChange?.Invoke(this, new RadRoutedEventArgs());
        }

        private void PanesSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var pane in Panes.Where(p => p.Content != null && !_panesSource.Cast<object>().Contains(p.Content)).ToList())
                {
                    DockingPanesFactory.RemovePane(pane);
                }
                return;
            }
            foreach (var item in e.OldItems?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                var pane = Panes.FirstOrDefault(p => ReferenceEquals(p.Content, item) || ReferenceEquals(p, item));
                if (pane != null)
                {
                    DockingPanesFactory.RemovePane(pane);
                }
            }
            foreach (var item in e.NewItems?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                AddPaneForItem(item);
            }
        }
    }
}
