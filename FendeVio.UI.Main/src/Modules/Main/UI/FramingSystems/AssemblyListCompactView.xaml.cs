#pragma warning disable 1591

namespace FendeVio.Modules.Main.UI.FramingSystems {
    
    
    /// <summary>
    /// AssemblyListCompactView
    /// </summary>
    public class AssemblyListCompactView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        public static readonly System.Windows.RoutedEvent AddingNewAssemblyEvent = System.Windows.EventManager.RegisterRoutedEvent("AddingNewAssembly", System.Windows.RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(AssemblyListCompactView));
        
        public static readonly System.Windows.RoutedEvent AssemblyDeletedEvent = System.Windows.EventManager.RegisterRoutedEvent("AssemblyDeleted", System.Windows.RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(AssemblyListCompactView));
        
        public static readonly System.Windows.RoutedEvent EditAssemblyClickedEvent = System.Windows.EventManager.RegisterRoutedEvent("EditAssemblyClicked", System.Windows.RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(AssemblyListCompactView));
        
        public static readonly System.Windows.RoutedEvent CopyAssemblyClickedEvent = System.Windows.EventManager.RegisterRoutedEvent("CopyAssemblyClicked", System.Windows.RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(AssemblyListCompactView));
        
        public static readonly System.Windows.RoutedEvent PasteAssemblyClickedEvent = System.Windows.EventManager.RegisterRoutedEvent("PasteAssemblyClicked", System.Windows.RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(AssemblyListCompactView));
        
        public static readonly System.Windows.DependencyProperty VendorProperty = System.Windows.DependencyProperty.Register("Vendor", typeof(FendeVio.Models.Vendor), typeof(AssemblyListCompactView), new System.Windows.PropertyMetadata((System.Windows.PropertyChangedCallback)null));
        
        public static readonly System.Windows.DependencyProperty IsFractionProperty = System.Windows.DependencyProperty.Register("IsFraction", typeof(bool), typeof(AssemblyListCompactView), new System.Windows.PropertyMetadata(false));
        
        public static readonly System.Windows.DependencyProperty ItemsSourceProperty = System.Windows.DependencyProperty.Register("ItemsSource", typeof(System.Collections.IList), typeof(AssemblyListCompactView), new System.Windows.PropertyMetadata(null, new System.Windows.PropertyChangedCallback(OnItemsSourceChanged)));
        
        public static readonly System.Windows.DependencyProperty ShowRevealProperty = System.Windows.DependencyProperty.Register("ShowReveal", typeof(bool), typeof(AssemblyListCompactView), new System.Windows.PropertyMetadata(false));
        
        public static readonly System.Windows.DependencyProperty AssemblyTypeProperty = System.Windows.DependencyProperty.Register("AssemblyType", typeof(FendeVio.Models.Assemblies.AssemblyType), typeof(AssemblyListCompactView), new System.Windows.PropertyMetadata(default(FendeVio.Models.Assemblies.AssemblyType)));
        
        public static readonly System.Windows.DependencyProperty IsEditableProperty = System.Windows.DependencyProperty.Register("IsEditable", typeof(bool), typeof(AssemblyListCompactView), new System.Windows.PropertyMetadata(true));
        
        public static readonly System.Windows.DependencyProperty CanCopyProperty = System.Windows.DependencyProperty.Register("CanCopy", typeof(bool), typeof(AssemblyListCompactView), new System.Windows.PropertyMetadata(false));
        
        public static readonly System.Windows.DependencyProperty CanPasteProperty = System.Windows.DependencyProperty.Register("CanPaste", typeof(bool), typeof(AssemblyListCompactView), new System.Windows.PropertyMetadata(false));
        
        public static readonly System.Windows.DependencyProperty MaxItemsProperty = System.Windows.DependencyProperty.Register("MaxItems", typeof(int?), typeof(AssemblyListCompactView), new System.Windows.PropertyMetadata(null, new System.Windows.PropertyChangedCallback(MaxItemsPropertyChanged)));
        
        internal static readonly System.Windows.DependencyPropertyKey CanAddPropertyKey = System.Windows.DependencyProperty.RegisterReadOnly("CanAdd", typeof(bool), typeof(AssemblyListCompactView), new System.Windows.PropertyMetadata(true));
        
        internal AssemblyListCompactView assemblyListCompactViewRoot;
        
        private bool _contentLoaded;
        
        public event System.Windows.RoutedEventHandler AddingNewAssembly {
            add {
                base.AddHandler(AddingNewAssemblyEvent, value);
            }
            remove {
                base.RemoveHandler(AddingNewAssemblyEvent, value);
            }
        }
        
        public event System.Windows.RoutedEventHandler AssemblyDeleted {
            add {
                base.AddHandler(AssemblyDeletedEvent, value);
            }
            remove {
                base.RemoveHandler(AssemblyDeletedEvent, value);
            }
        }
        
        public event System.Windows.RoutedEventHandler EditAssemblyClicked {
            add {
                base.AddHandler(EditAssemblyClickedEvent, value);
            }
            remove {
                base.RemoveHandler(EditAssemblyClickedEvent, value);
            }
        }
        
        public event System.Windows.RoutedEventHandler CopyAssemblyClicked {
            add {
                base.AddHandler(CopyAssemblyClickedEvent, value);
            }
            remove {
                base.RemoveHandler(CopyAssemblyClickedEvent, value);
            }
        }
        
        public event System.Windows.RoutedEventHandler PasteAssemblyClicked {
            add {
                base.AddHandler(PasteAssemblyClickedEvent, value);
            }
            remove {
                base.RemoveHandler(PasteAssemblyClickedEvent, value);
            }
        }
        
        public AssemblyListCompactView() {
            this.InitializeComponent();
            // Initialize CanAdd property based on initial state
            this.UpdateCanAddProperty();
        }
        
        public FendeVio.Models.Vendor Vendor {
            get {
                return ((FendeVio.Models.Vendor)(this.GetValue(VendorProperty)));
            }
            set {
                this.SetValue(VendorProperty, value);
            }
        }
        
        public bool IsFraction {
            get {
                return ((bool)(this.GetValue(IsFractionProperty)));
            }
            set {
                this.SetValue(IsFractionProperty, value);
            }
        }
        
        public System.Collections.IList ItemsSource {
            get {
                return ((System.Collections.IList)(this.GetValue(ItemsSourceProperty)));
            }
            set {
                this.SetValue(ItemsSourceProperty, value);
            }
        }
        
        public bool ShowReveal {
            get {
                return ((bool)(this.GetValue(ShowRevealProperty)));
            }
            set {
                this.SetValue(ShowRevealProperty, value);
            }
        }

        private static void OnItemsSourceChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var control = (AssemblyListCompactView)d;
            
            // Unsubscribe from old collection
            if (e.OldValue is System.Collections.Specialized.INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= control.OnCollectionChanged;
            }
            
            // Subscribe to new collection
            if (e.NewValue is System.Collections.Specialized.INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += control.OnCollectionChanged;
            }
            
            // Update CanAdd based on new collection
            control.UpdateCanAddProperty();
        }

        private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.UpdateCanAddProperty();
        }
        
        private void UpdateCanAddProperty()
        {
            // Check if ItemsSource has reached the maximum number of items
            if (this.ItemsSource != null && this.MaxItems.HasValue)
            {
                if (this.ItemsSource.Count >= this.MaxItems.Value)
                {
                    this.SetValue(CanAddPropertyKey, false);
                    return;
                }
            }
            
            this.SetValue(CanAddPropertyKey, true);
        }
        
        public FendeVio.Models.Assemblies.AssemblyType AssemblyType {
            get {
                return ((FendeVio.Models.Assemblies.AssemblyType)(this.GetValue(AssemblyTypeProperty)));
            }
            set {
                this.SetValue(AssemblyTypeProperty, value);
            }
        }
        
        public bool IsEditable {
            get {
                return ((bool)(this.GetValue(IsEditableProperty)));
            }
            set {
                this.SetValue(IsEditableProperty, value);
            }
        }
        
        public bool CanCopy {
            get {
                return ((bool)(this.GetValue(CanCopyProperty)));
            }
            set {
                this.SetValue(CanCopyProperty, value);
            }
        }
        
        public bool CanPaste {
            get {
                return ((bool)(this.GetValue(CanPasteProperty)));
            }
            set {
                this.SetValue(CanPasteProperty, value);
            }
        }
        
        public int? MaxItems {
            get {
                return ((int?)(this.GetValue(MaxItemsProperty)));
            }
            set {
                this.SetValue(MaxItemsProperty, value);
            }
        }
        
        private static void MaxItemsPropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var control = (AssemblyListCompactView)d;
            control.UpdateCanAddProperty();
        }
        
        public bool CanAdd {
            get => (bool)GetValue(CanAddPropertyKey.DependencyProperty);
        }
        
        /// <summary>
        /// Command to set an assembly as the default
        /// </summary>
        public Prism.Commands.DelegateCommand<FendeVio.Modules.Main.UI.Assemblies.IAssemblyViewModel> SetDefaultAssemblyCommand
        {
            get
            {
                return _setDefaultAssemblyCommand ?? (_setDefaultAssemblyCommand = new Prism.Commands.DelegateCommand<FendeVio.Modules.Main.UI.Assemblies.IAssemblyViewModel>(SetDefaultAssembly));
            }
        }
        
        private Prism.Commands.DelegateCommand<FendeVio.Modules.Main.UI.Assemblies.IAssemblyViewModel> _setDefaultAssemblyCommand;
        
        /// <summary>
        /// Sets the specified assembly as the default (sort order 0)
        /// </summary>
        public void SetDefaultAssembly(FendeVio.Modules.Main.UI.Assemblies.IAssemblyViewModel assembly)
        {
            if (ItemsSource == null)
                return;
            
            // Find the assembly in the collection and move it to position 0
            // All existing assemblies get their Order updated
            assembly.Order = 0;
            int order = 1;
            foreach (var item in ItemsSource)
            {
                if (item is FendeVio.Modules.Main.UI.Assemblies.IAssemblyViewModel a && a != assembly)
                {
                    a.Order = order;
                }
                order++;
            }
            
            // Remove and re-add to move to position 0
            ItemsSource.Remove(assembly);
            ItemsSource.Insert(0, assembly);
        }
        
        private void AddAssemblyClickHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            OnAddAssemblyClicked();
        }
        
        protected void OnAddAssemblyClicked()
        {
            AddingNewAssemblyEventArgs addAssemblyClickedArgs = new AddingNewAssemblyEventArgs(AddingNewAssemblyEvent, this.AssemblyType);
            RaiseEvent(addAssemblyClickedArgs);
            
            if (addAssemblyClickedArgs.Cancel || addAssemblyClickedArgs.NewAssembly == null)
            {
                return;
            }
            
            ItemsSource?.Add(addAssemblyClickedArgs.NewAssembly);
        }
        
        private void DeleteAssemblyClickHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            Telerik.Windows.Controls.RadWindow.Confirm("Are you sure you'd like to delete this assembly?", (s, args) => DeleteAssemblyOnClosed((System.Windows.FrameworkElement)sender, args));
        }
        
        private void DeleteAssemblyOnClosed(System.Windows.FrameworkElement element, Telerik.Windows.Controls.WindowClosedEventArgs e)
        {
            if (e.DialogResult.GetValueOrDefault())
            {
                object deletedElement = element.DataContext;
                if (deletedElement == null || ItemsSource == null)
                {
                    return;
                }
                
                ItemsSource.Remove(deletedElement);
                OnDeletedAssembly(deletedElement);
            }
        }
        
        protected void OnDeletedAssembly(object deletedAssembly)
        {
            AssemblyDeletedEventArgs assemblyDeletedArgs = new AssemblyDeletedEventArgs(AssemblyDeletedEvent, deletedAssembly);
            RaiseEvent(assemblyDeletedArgs);
        }
        
        private void EditAssemblyClickHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            object assemblyToEdit = ((System.Windows.FrameworkElement)(sender)).DataContext;
            if (assemblyToEdit == null)
            {
                return;
            }
            
            OnEditAssemblyClicked(assemblyToEdit);
        }
        
        protected void OnEditAssemblyClicked(object assemblyToEdit)
        {
            AssemblyClickedEventArgs editAssemblyClickedArgs = new AssemblyClickedEventArgs(EditAssemblyClickedEvent, assemblyToEdit);
            RaiseEvent(editAssemblyClickedArgs);
        }
        
        private void CopyAssemblyClickHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            object assemblyToCopy = ((System.Windows.FrameworkElement)(sender)).DataContext;
            if (assemblyToCopy == null)
            {
                return;
            }
            
            OnCopyAssemblyClicked(assemblyToCopy);
        }
        
        protected void OnCopyAssemblyClicked(object assemblyToCopy)
        {
            AssemblyClickedEventArgs copyAssemblyClickedArgs = new AssemblyClickedEventArgs(CopyAssemblyClickedEvent, assemblyToCopy);
            RaiseEvent(copyAssemblyClickedArgs);
        }
        
        private void PasteAssemblyClickHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ItemsSource == null)
            {
                return;
            }
            
            PasteAssemblyClickedEventArgs pasteEventArgs = new PasteAssemblyClickedEventArgs(PasteAssemblyClickedEvent, AssemblyType, ItemsSource.Count);
            RaiseEvent(pasteEventArgs);
            
            if (pasteEventArgs.Cancel || pasteEventArgs.NewAssembly == null)
            {
                return;
            }
            
            ItemsSource.Add(pasteEventArgs.NewAssembly);
        }
        
        private void MoveAssemblyUpClickHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            object assembly = ((System.Windows.FrameworkElement)(sender)).DataContext;
            if (assembly == null || ItemsSource == null)
                return;
            
            int currentIndex = ItemsSource.IndexOf(assembly);
            if (currentIndex > 0)
            {
                ItemsSource.RemoveAt(currentIndex);
                ItemsSource.Insert(currentIndex - 1, assembly);
                UpdateAssemblyOrders();
            }
        }
        
        private void MoveAssemblyDownClickHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            object assembly = ((System.Windows.FrameworkElement)(sender)).DataContext;
            if (assembly == null || ItemsSource == null)
                return;
            
            int currentIndex = ItemsSource.IndexOf(assembly);
            if (currentIndex >= 0 && currentIndex < ItemsSource.Count - 1)
            {
                ItemsSource.RemoveAt(currentIndex);
                ItemsSource.Insert(currentIndex + 1, assembly);
                UpdateAssemblyOrders();
            }
        }
        
        private void UpdateAssemblyOrders()
        {
            if (ItemsSource == null)
                return;
            
            // Always ensure all assemblies have sequential Order values matching their position
            for (int i = 0; i < ItemsSource.Count; i++)
            {
                if (ItemsSource[i] is FendeVio.Modules.Main.UI.Assemblies.IAssemblyViewModel assembly)
                {
                    assembly.Order = i;
                }
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.10.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/FendeVio.UI.Main;component/ui/framingsystems/assemblylistcompactview.xaml" +
                    "", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\UI\FramingSystems\AssemblyListCompactView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.10.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.assemblyListCompactViewRoot = ((FendeVio.Modules.Main.UI.FramingSystems.AssemblyListCompactView)(target));
                return;
            case 7:
            
            #line 131 "..\..\..\..\UI\FramingSystems\AssemblyListCompactView.xaml"
            ((Telerik.Windows.Controls.RadButton)(target)).Click += new System.Windows.RoutedEventHandler(this.PasteAssemblyClickHandler);
            
            #line default
            #line hidden
            return;
            case 8:
            
            #line 133 "..\..\..\..\UI\FramingSystems\AssemblyListCompactView.xaml"
            ((Telerik.Windows.Controls.RadButton)(target)).Click += new System.Windows.RoutedEventHandler(this.AddAssemblyClickHandler);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.10.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 2:
            
            #line 67 "..\..\..\..\UI\FramingSystems\AssemblyListCompactView.xaml"
            ((Telerik.Windows.Controls.RadButton)(target)).Click += new System.Windows.RoutedEventHandler(this.MoveAssemblyUpClickHandler);
            
            #line default
            #line hidden
            break;
            case 3:
            
            #line 73 "..\..\..\..\UI\FramingSystems\AssemblyListCompactView.xaml"
            ((Telerik.Windows.Controls.RadButton)(target)).Click += new System.Windows.RoutedEventHandler(this.MoveAssemblyDownClickHandler);
            
            #line default
            #line hidden
            break;
            case 4:
            
            #line 96 "..\..\..\..\UI\FramingSystems\AssemblyListCompactView.xaml"
            ((Telerik.Windows.Controls.RadButton)(target)).Click += new System.Windows.RoutedEventHandler(this.CopyAssemblyClickHandler);
            
            #line default
            #line hidden
            break;
            case 5:
            
            #line 80 "..\..\..\..\UI\FramingSystems\AssemblyListCompactView.xaml"
            ((Telerik.Windows.Controls.RadButton)(target)).Click += new System.Windows.RoutedEventHandler(this.DeleteAssemblyClickHandler);
            
            #line default
            #line hidden
            break;
            case 6:
            
            #line 89 "..\..\..\..\UI\FramingSystems\AssemblyListCompactView.xaml"
            ((Telerik.Windows.Controls.RadButton)(target)).Click += new System.Windows.RoutedEventHandler(this.EditAssemblyClickHandler);
            
            #line default
            #line hidden
            break;
            }
        }
    }
}

#pragma warning restore 1591
