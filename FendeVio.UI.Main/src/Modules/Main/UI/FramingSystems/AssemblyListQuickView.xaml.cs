/*
 * Shows an editable list of assemblies bound through ItemsSource and turns the row buttons' clicks
 * into bubbling routed events for a hosting editor, which ForwardToCommand maps onto that editor's
 * commands. Add and paste raise their event first and then append only the object a handler put
 * into the args, unless the handler cancels. Delete asks for confirmation, removes the row's
 * DataContext item and then raises its event. Reordering edits ItemsSource in place and renumbers
 * each IAssemblyViewModel's Order to match its index, and CanAdd is recomputed whenever
 * ItemsSource, its contents or MaxItems change.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using Prism.Commands;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Validators;
using Telerik.Windows.Controls;
using FendeVio.Modules.Main.UI.Assemblies;
using System.Windows.Markup;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    /// <summary>
    /// Interaction logic for AssemblyListQuickView.xaml
    /// </summary>
    public partial class AssemblyListQuickView : UserControl, IComponentConnector
    {
        #region Events

        /// <summary>
        /// All five events bubble, so any ancestor, such as the hosting editor, can handle them;
        /// their args carry the row item or collect a new one from the handler.
        /// </summary>
        public static readonly RoutedEvent AddingNewAssemblyEvent = EventManager.RegisterRoutedEvent(
            "AddingNewAssembly", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AssemblyListQuickView));

        public event RoutedEventHandler AddingNewAssembly
        {
            add { AddHandler(AddingNewAssemblyEvent, value); }
            remove { RemoveHandler(AddingNewAssemblyEvent, value); }
        }

        public static readonly RoutedEvent AssemblyDeletedEvent = EventManager.RegisterRoutedEvent(
            "AssemblyDeleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AssemblyListQuickView));

        public event RoutedEventHandler AssemblyDeleted
        {
            add { AddHandler(AssemblyDeletedEvent, value); }
            remove { RemoveHandler(AssemblyDeletedEvent, value); }
        }

        public static readonly RoutedEvent EditAssemblyClickedEvent = EventManager.RegisterRoutedEvent(
            "EditAssemblyClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AssemblyListQuickView));

        public event RoutedEventHandler EditAssemblyClicked
        {
            add { AddHandler(EditAssemblyClickedEvent, value); }
            remove { RemoveHandler(EditAssemblyClickedEvent, value); }
        }

        public static readonly RoutedEvent CopyAssemblyClickedEvent = EventManager.RegisterRoutedEvent(
            "CopyAssemblyClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AssemblyListQuickView));

        public event RoutedEventHandler CopyAssemblyClicked
        {
            add { AddHandler(CopyAssemblyClickedEvent, value); }
            remove { RemoveHandler(CopyAssemblyClickedEvent, value); }
        }

        public static readonly RoutedEvent PasteAssemblyClickedEvent = EventManager.RegisterRoutedEvent(
            "PasteAssemblyClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AssemblyListQuickView));

        public event RoutedEventHandler PasteAssemblyClicked
        {
            add { AddHandler(PasteAssemblyClickedEvent, value); }
            remove { RemoveHandler(PasteAssemblyClickedEvent, value); }
        }

        /// <summary>
        /// Hands one of these bubbling events, caught by the hosting editor, to the editor's
        /// matching command with the event args as its parameter.
        /// </summary>
        public static void ForwardToCommand(RoutedEventArgs e, ICommand adding, ICommand deleted, ICommand edit, ICommand copy, ICommand paste)
        {
            // An event other than these five selects no command, so the call does nothing; a
            // matched command also does nothing when CanExecute rejects the args.
            var command = e.RoutedEvent == AddingNewAssemblyEvent ? adding
                : e.RoutedEvent == AssemblyDeletedEvent ? deleted
                : e.RoutedEvent == EditAssemblyClickedEvent ? edit
                : e.RoutedEvent == CopyAssemblyClickedEvent ? copy
                : e.RoutedEvent == PasteAssemblyClickedEvent ? paste : null;
            if (command != null && command.CanExecute(e))
                command.Execute(e);
        }

        #endregion

        #region Constructors

        public AssemblyListQuickView()
        {
            InitializeComponent();
        }

        #endregion

        #region Dependency Properties

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(string), typeof(AssemblyListQuickView),
                new PropertyMetadata(null));

        public Vendor Vendor
        {
            get => (Vendor)GetValue(VendorProperty);
            set => SetValue(VendorProperty, value);
        }

        public static readonly DependencyProperty VendorProperty =
            DependencyProperty.Register(nameof(Vendor), typeof(Vendor), typeof(AssemblyListQuickView),
                new PropertyMetadata(null));

        public bool IsFraction
        {
            get => (bool)GetValue(IsFractionProperty);
            set => SetValue(IsFractionProperty, value);
        }

        public static readonly DependencyProperty IsFractionProperty =
            DependencyProperty.Register(nameof(IsFraction), typeof(bool), typeof(AssemblyListQuickView),
                new PropertyMetadata(false));

        /// <summary>
        /// Typed as a plain IList, so add, move and delete work on any list, but only a list that
        /// also implements INotifyCollectionChanged keeps CanAdd current as its items change.
        /// </summary>
        public IList? ItemsSource
        {
            get => (IList?)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IList), typeof(AssemblyListQuickView),
                new PropertyMetadata(default, OnItemsSourceChanged));

        public bool? ShowReveal
        {
            get => (bool?)GetValue(ShowRevealProperty);
            set => SetValue(ShowRevealProperty, value);
        }

        /// <summary>
        /// Registered as bool while the wrapper exposes bool?, so the getter never returns null.
        /// </summary>
        public static readonly DependencyProperty ShowRevealProperty =
            DependencyProperty.Register(nameof(ShowReveal), typeof(bool), typeof(AssemblyListQuickView),
                new PropertyMetadata(false));

        /// <summary>
        /// Moves the CollectionChanged subscription from the old list to the new one, so a replaced
        /// list no longer drives this view's CanAdd, then recomputes CanAdd for the new list's
        /// count.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var assemblyListQuickView = (AssemblyListQuickView)d;

            // Unsubscribe from the old collection
            if (e.OldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= assemblyListQuickView.OnCollectionChanged;
            }

            // Subscribe to the new collection
            if (e.NewValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += assemblyListQuickView.OnCollectionChanged;
            }

            // Update CanAdd when ItemsSource changes
            assemblyListQuickView.UpdateCanAddProperty();
        }

        // Event handler for collection changes
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateCanAddProperty();
        }

        // Update CanAdd based on item count and MaxItems
        private void UpdateCanAddProperty()
        {
            // With MaxItems 3, a list of 2 items gives CanAdd true and a list of 3 or more gives
            // false; a null MaxItems or a null ItemsSource lifts the limit. Until ItemsSource or
            // MaxItems is first set, CanAdd keeps its registered default of false.
            if (ItemsSource != null && MaxItems.HasValue)
            {
                // Update CanAdd based on whether the item count is less than MaxItems
                if (ItemsSource.Count < MaxItems.Value)
                {
                    SetValue(CanAddPropertyKey, true);
                }
                else
                {
                    SetValue(CanAddPropertyKey, false);
                }
            }
            else
            {
                // No restriction on item count, default to true
                SetValue(CanAddPropertyKey, true);
            }
        }

        public AssemblyType AssemblyType
        {
            get => (AssemblyType)GetValue(AssemblyTypeProperty);
            set => SetValue(AssemblyTypeProperty, value);
        }

        /// <summary>
        /// Defaults to BidScope, and its current value is copied into the args of each add and
        /// paste event so handlers know which kind of assembly to supply.
        /// </summary>
        public static readonly DependencyProperty AssemblyTypeProperty =
            DependencyProperty.Register(nameof(AssemblyType), typeof(AssemblyType), typeof(AssemblyListQuickView),
                new PropertyMetadata(AssemblyType.BidScope));

        public bool AddButtonIsVisible
        {
            get => (bool)GetValue(AddButtonIsVisibleProperty);
            set => SetValue(AddButtonIsVisibleProperty, value);
        }

        public static readonly DependencyProperty AddButtonIsVisibleProperty =
            DependencyProperty.Register(nameof(AddButtonIsVisible), typeof(bool), typeof(AssemblyListQuickView),
                new PropertyMetadata(true));

        public bool IsEditable
        {
            get => (bool)GetValue(IsEditableProperty);
            set => SetValue(IsEditableProperty, value);
        }

        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register(nameof(IsEditable), typeof(bool), typeof(AssemblyListQuickView),
                new PropertyMetadata(true));

        public bool CanCopy
        {
            get => (bool)GetValue(CanCopyProperty);
            set => SetValue(CanCopyProperty, value);
        }

        public static readonly DependencyProperty CanCopyProperty =
            DependencyProperty.Register(nameof(CanCopy), typeof(bool), typeof(AssemblyListQuickView),
                new PropertyMetadata(false));

        public bool CanPaste
        {
            get => (bool)GetValue(CanPasteProperty);
            set => SetValue(CanPasteProperty, value);
        }

        public static readonly DependencyProperty CanPasteProperty =
            DependencyProperty.Register(nameof(CanPaste), typeof(bool), typeof(AssemblyListQuickView),
                new PropertyMetadata(false));

        /// <summary>
        /// Null means no limit; changing it recomputes CanAdd through MaxItemsPropertyChanged.
        /// </summary>
        public int? MaxItems
        {
            get => (int?)GetValue(MaxItemsProperty);
            set => SetValue(MaxItemsProperty, value);
        }

        public static readonly DependencyProperty MaxItemsProperty =
            DependencyProperty.Register(nameof(MaxItems), typeof(int?), typeof(AssemblyListQuickView),
                new PropertyMetadata(null, MaxItemsPropertyChanged));

        private static void MaxItemsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AssemblyListQuickView)d).UpdateCanAddProperty();
        }

        /// <summary>
        /// Registered read-only, so only code holding this internal key can write CanAdd, while
        /// bindings read it through the public CanAdd wrapper.
        /// </summary>
        internal static readonly DependencyPropertyKey CanAddPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(CanAdd), typeof(bool), typeof(AssemblyListQuickView),
                new PropertyMetadata(false));

        public bool CanAdd => (bool)GetValue(CanAddPropertyKey.DependencyProperty);

        #endregion Dependency Properties

        private DelegateCommand<IAssemblyViewModel>? _setDefaultAssemblyCommand;

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public DelegateCommand<IAssemblyViewModel> SetDefaultAssemblyCommand => _setDefaultAssemblyCommand ??= new DelegateCommand<IAssemblyViewModel>(SetDefaultAssembly);

        /// <summary>
        /// Makes the chosen assembly first in both Order and list position.
        /// </summary>
        public void SetDefaultAssembly(IAssemblyViewModel assembly)
        {
            assembly.Order = 0;
            int order = 1;

            foreach (var item in ItemsSource)
            {
                if (item is IAssemblyViewModel otherAssembly && item != assembly)
                {
                    otherAssembly.Order = order;
                }

                // The counter advances for every item, the chosen one included, so each other
                // IAssemblyViewModel gets its old index plus one: in [A, B, C] with B chosen, A
                // gets 1 and C gets 3.
                order += 1;
            }

            // Removing and reinserting at index 0 shifts only the items that were ahead of it down
            // by one; the items after it keep their positions.
            ItemsSource.Remove(assembly);
            ItemsSource.Insert(0, assembly);
        }

        private void AddAssemblyClickHandler(object sender, RoutedEventArgs e)
        {
            OnAddAssemblyClicked();
        }

        /// <summary>
        /// Handlers run synchronously inside RaiseEvent, so once it returns they may have set
        /// Cancel or supplied NewAssembly; the view only appends and leaves creating the assembly
        /// to the handler.
        /// </summary>
        protected void OnAddAssemblyClicked()
        {
            var routedEvent = new AddingNewAssemblyEventArgs(AddingNewAssemblyEvent, AssemblyType);
            RaiseEvent(routedEvent);

            // A handler that neither cancels nor supplies an object leaves the list unchanged.
            if (routedEvent.Cancel || routedEvent.NewAssembly == null)
                return;

            ItemsSource.Add(routedEvent.NewAssembly);
        }

        private void DeleteAssemblyClickHandler(object sender, RoutedEventArgs e)
        {
            // The sender is the row's button, captured so the callback can read that row's item
            // after the dialog closes.
            RadWindow.Confirm("Are you sure you'd like to delete this assembly?",
                (s, a) => DeleteAssemblyOnClosed((FrameworkElement)sender, a));
        }

        private void DeleteAssemblyOnClosed(FrameworkElement element, WindowClosedEventArgs e)
        {
            // A null DialogResult, as when the dialog closes without a choice, counts as no.
            if (e.DialogResult.GetValueOrDefault())
            {
                var assembly = element.DataContext;

                if (assembly == null)
                    return;

                // The item leaves the list before the event is raised, so handlers already see the
                // collection without it.
                ItemsSource.Remove(assembly);

                OnDeletedAssembly(assembly);
            }
        }

        protected void OnDeletedAssembly(object deletedAssembly)
        {
            var routedEvent = new AssemblyDeletedEventArgs(AssemblyDeletedEvent, deletedAssembly);
            RaiseEvent(routedEvent);
        }

        private void EditAssemblyClickHandler(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext is the row's item, and the event carries it as is;
            // a row with no item raises nothing.
            var assemblyToEdit = ((FrameworkElement)sender).DataContext;

            if (assemblyToEdit == null)
                return;

            OnEditAssemblyClicked(assemblyToEdit);
        }

        protected void OnEditAssemblyClicked(object assemblyToEdit)
        {
            var routedEvent = new AssemblyClickedEventArgs(EditAssemblyClickedEvent, assemblyToEdit);
            RaiseEvent(routedEvent);
        }

        private void CopyAssemblyClickHandler(object sender, RoutedEventArgs e)
        {
            // Same pattern as edit: the row's item travels in the copy event's args.
            var assemblyToCopy = ((FrameworkElement)sender).DataContext;

            if (assemblyToCopy == null)
                return;

            OnCopyAssemblyClicked(assemblyToCopy);
        }

        protected void OnCopyAssemblyClicked(object assemblyToEdit)
        {
            var routedEvent = new AssemblyClickedEventArgs(CopyAssemblyClickedEvent, assemblyToEdit);
            RaiseEvent(routedEvent);
        }
        private void PasteAssemblyClickHandler(object sender, RoutedEventArgs e)
        {
            // The count is taken before anything is pasted, so handlers see how many assemblies
            // the list held when paste was clicked.
            var routedEvent = new PasteAssemblyClickedEventArgs(PasteAssemblyClickedEvent, AssemblyType, ItemsSource.Count);
            RaiseEvent(routedEvent);

            // Same rule as adding: a cancel or a missing NewAssembly leaves the list as it was.
            if (routedEvent.Cancel || routedEvent.NewAssembly == null)
                return;

            ItemsSource.Add(routedEvent.NewAssembly);
        }

        private void MoveAssemblyUpClickHandler(object sender, RoutedEventArgs e)
        {
            var assembly = ((FrameworkElement)sender).DataContext;
            if (assembly == null || ItemsSource == null) return;

            // IndexOf gives -1 for an item not in the list, which fails the > 0 test, and index 0
            // is already first. Example: in [A, B, C], clicking C removes index 2 and inserts at
            // 1, giving [A, C, B] with Orders 0, 1, 2.
            int currentIndex = ItemsSource.IndexOf(assembly);
            if (currentIndex > 0)
            {
                ItemsSource.RemoveAt(currentIndex);
                ItemsSource.Insert(currentIndex - 1, assembly);
                UpdateAssemblyOrders();
            }
        }

        private void MoveAssemblyDownClickHandler(object sender, RoutedEventArgs e)
        {
            var assembly = ((FrameworkElement)sender).DataContext;
            if (assembly == null || ItemsSource == null) return;

            int currentIndex = ItemsSource.IndexOf(assembly);
            // Requires a found item that is not last: in [A, B, C], B at index 1 moves to 2,
            // giving [A, C, B], while C at index 2 stays where it is.
            if (currentIndex >= 0 && currentIndex < ItemsSource.Count - 1)
            {
                ItemsSource.RemoveAt(currentIndex);
                ItemsSource.Insert(currentIndex + 1, assembly);
                UpdateAssemblyOrders();
            }
        }

        /// <summary>
        /// Items that are not IAssemblyViewModel keep their Order but still take up an index, so
        /// each assembly's number matches its list position rather than a dense count of
        /// assemblies.
        /// </summary>
        private void UpdateAssemblyOrders()
        {
            // This method ensures that the order of assemblies is updated
            for (int i = 0; i < ItemsSource.Count; i++)
            {
                if (ItemsSource[i] is IAssemblyViewModel assembly)
                {
                    assembly.Order = i;
                }
            }
        }
    }
}
