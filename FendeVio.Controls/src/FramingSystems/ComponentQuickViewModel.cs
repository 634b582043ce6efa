/*
 * Holds the editable part rows of one component and always keeps an empty placeholder row at the
 * end. When the placeholder resolves a Part, it becomes a normal row and a new placeholder is
 * appended. The focus commands record the active row on the parent ConfiguratorBase. On losing
 * focus, a row whose part is unknown is looked up and may be offered to the configurator to
 * create; a cleared row is removed and the rest are renumbered from 1. The CAD detail commands
 * hand DetailFilePath to the configurator.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Linq;
using System.Windows;
using FendeVio.Controls.Common;
using FendeVio.Entities;

namespace FendeVio.Controls.FramingSystems
{
    public class ComponentQuickViewModel : ViewModelBase
    {
        private ComponentPartViewModel _newComponentPartPlaceholder;
        private int _componentId;
        private string _header;
        private string _detailFilePath;
        private string _detailLabel;
        private bool _isFocused;
        private bool _componentCanHaveSpacedParts;
        private bool _canHaveLengthAdjustments;

        private RelayCommand _viewCadDetailCommand;
        private RelayCommand _editCadDetailCommand;
        private RelayCommand<ComponentPartViewModel> _gotFocusCommand;
        private RelayCommand<ComponentPartViewModel> _lostFocusCommand;

        private ObservableCollection<ComponentPartViewModel> _componentParts;

        /// <summary>
        /// parentConfigurator is assigned before ComponentParts because the ComponentParts setter
        /// adds a placeholder through AddItem, which reads parentConfigurator.SystemId. A new
        /// instance therefore starts with one empty row.
        /// </summary>
        public ComponentQuickViewModel(ConfiguratorBase owner)
        {
            parentConfigurator = owner;
            ComponentParts = new ObservableCollection<ComponentPartViewModel>();
        }

        
        internal ConfiguratorBase parentConfigurator { get; private set; }

   
        /// <summary>
        /// A real change also refreshes the capability flags. Rows that already exist keep the
        /// ComponentId they copied in AddItem.
        /// </summary>
        public int ComponentId
        {
            get => _componentId;
            set
            {
                if (_componentId != value)
                {
                    _componentId = value;
                    RaisePropertyChanged("ComponentId");
                    UpdateComponentCapabilities();
                }
            }
        }

        public string Header
        {
            get => _header;
            set => Set(() => Header, ref _header, value);
        }

        public string DetailFilePath
        {
            get => _detailFilePath;
            set
            {
                // Both CAD commands use this value in CanExecute, so they are told to re-query it.
                Set(() => DetailFilePath, ref _detailFilePath, value);
                ViewCadDetailCommand.RaiseCanExecuteChanged();
                EditCadDetailCommand.RaiseCanExecuteChanged();
            }
        }

        public string DetailLabel
        {
            get => _detailLabel;
            set => Set(() => DetailLabel, ref _detailLabel, value);
        }

        public bool IsFocused
        {
            get => _isFocused;
            set => Set(() => IsFocused, ref _isFocused, value);
        }

        public bool ComponentCanHaveSpacedParts
        {
            get => _componentCanHaveSpacedParts;
            set => Set(() => ComponentCanHaveSpacedParts, ref _componentCanHaveSpacedParts, value);
        }

        public bool CanHaveLengthAdjustments
        {
            get => _canHaveLengthAdjustments;
            set => Set(() => CanHaveLengthAdjustments, ref _canHaveLengthAdjustments, value);
        }

        public RelayCommand ViewCadDetailCommand
        {
            get
            {
                return _viewCadDetailCommand
                    ?? (_viewCadDetailCommand = new RelayCommand(ExecuteViewDetailCommand, CanExecuteViewDetailCommand));
            }
        }

        private bool CanExecuteViewDetailCommand()
        {
            return !string.IsNullOrWhiteSpace(DetailFilePath);
        }

        private void ExecuteViewDetailCommand()
        {
            // Repeats the CanExecute test for the case where the command is invoked without
            // checking it first.
            if (string.IsNullOrWhiteSpace(DetailFilePath)) {
                return;
            }
            parentConfigurator.OpenCadViewer(this);
        }


        public RelayCommand EditCadDetailCommand
        {
            get
            {
                return _editCadDetailCommand
                    ?? (_editCadDetailCommand = new RelayCommand(ExecuteEditCadDetailCommand, CanExecuteEditCadDetailCommand));
            }
        }

        private bool CanExecuteEditCadDetailCommand()
        {
            return !string.IsNullOrWhiteSpace(DetailFilePath);
        }

        private void ExecuteEditCadDetailCommand()
        {
            // A failure in the configurator's edit action is reported to the user in a message box
            // instead of propagating.
            try {
                parentConfigurator.EditCadDetail(DetailFilePath);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message.ToString());
            }
        }

        public RelayCommand<ComponentPartViewModel> GotFocusCommand
        {
            get
            {
                return _gotFocusCommand
                    ?? (_gotFocusCommand = new RelayCommand<ComponentPartViewModel>(ExecuteGotFocusCommand));
            }
        }

        private void ExecuteGotFocusCommand(ComponentPartViewModel cpvm)
        {
            // Any exception while marking the row as focused is discarded.
            try {
                cpvm.IsFocused = true;
                IsFocused = true;
                parentConfigurator.CurrentComponentPart = cpvm;
            } catch {
            }
        }

        public RelayCommand<ComponentPartViewModel> LostFocusCommand
        {
            get
            {
                return _lostFocusCommand
                    ?? (_lostFocusCommand = new RelayCommand<ComponentPartViewModel>(OnComponentPartFieldLostFocus));
            }
        }

        private void OnComponentPartFieldLostFocus(ComponentPartViewModel cpvm)
        {
            try {
                // Only rows where text was typed but no part was resolved are looked up. If the
                // first lookup misses, the configurator may add the number as a new part, and the
                // lookup is repeated once. SetPart then records "Part not found" if it is still
                // null.
                if (cpvm.Part == null && !string.IsNullOrEmpty(cpvm.InputText)) {
                    {
                        // Give the owner a chance to add this as a new part if it wants to
                        var part = FindPart(cpvm.PartNumber);
                        if (part == null) {
                            parentConfigurator.HandleUserEnteredNewPart(cpvm.PartNumber);
                            part = FindPart(cpvm.PartNumber);
                        }
                        cpvm.SetPart(part);
                    }
                }

                cpvm.IsFocused = false;
                IsFocused = false;
                parentConfigurator.CurrentComponentPart = null;

                // Only real rows are removed, never the placeholder. Indexes stay 1-based and
                // contiguous: clearing row 2 of rows 1, 2, 3 and placeholder 4 leaves them
                // numbered 1, 2, 3.
                if (!cpvm.IsNewItem && string.IsNullOrEmpty(cpvm.InputText)) {
                    if (ComponentParts.Contains(cpvm)) {
                        ComponentParts.Remove(cpvm);
                        for (var i = 0; i < ComponentParts.Count; i++) {
                            ComponentParts[i].Index = i + 1;
                        }
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message.ToString());
            }
        }

        public ObservableCollection<ComponentPartViewModel> ComponentParts
        {
            get { return _componentParts; }
            // Every assignment, even of the same collection, appends a new placeholder to the
            // collection being set.
            set {
                Set(() => ComponentParts, ref _componentParts, value);
                AddEmptyLastItemAndListenForChanges();
            }
        }

        public Part FindPart(string partNumber)
        {
            return parentConfigurator.FindPart(partNumber);
        }

        void NewComponentPartPlaceholder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the placeholder's Part counts, which happens when its part number
            // resolves. At that point it is promoted and a new empty row is appended.
            if (UserChangedTheInputText(e)) {
                var copvm = sender as ComponentPartViewModel;
                if (copvm != null && copvm.IsNewItem && copvm.Part != null) {
                    AddEmptyLastItemAndListenForChanges();
                }
            }
        }

        /// <summary>
        /// The order matters. The old placeholder is unhooked and marked as a real row first, then
        /// the new row is added, then it is hooked. With two rows, the old placeholder keeps index
        /// 2 and the new one gets 3.
        /// </summary>
        private void AddEmptyLastItemAndListenForChanges()
        {
            StopListeningForUserInteractionWithLastItem();
            AddAnEmptyComponentPartItem();
            StartListeningForUserInteractionWithLastItem();
        }

        private void AddAnEmptyComponentPartItem()
        {
            AddItem();
            _newComponentPartPlaceholder = ComponentParts.Last();
        }

        private void StopListeningForUserInteractionWithLastItem()
        {
            if (_newComponentPartPlaceholder != null) {
                _newComponentPartPlaceholder.PropertyChanged -= NewComponentPartPlaceholder_PropertyChanged;
                _newComponentPartPlaceholder.Index = ComponentParts.Count;
                _newComponentPartPlaceholder.IsNewItem = false;
            }
        }

        private bool UserChangedTheInputText(PropertyChangedEventArgs e)
        {
            // Only the "Part" property name counts. Text edits alone do not promote the
            // placeholder.
            return e.PropertyName == "Part";
        }

        private void StartListeningForUserInteractionWithLastItem()
        {
            if (_newComponentPartPlaceholder != null) {
                _newComponentPartPlaceholder.PropertyChanged += NewComponentPartPlaceholder_PropertyChanged;
                // Set after the row is added, so Count equals the placeholder's own 1-based
                // position.
                _newComponentPartPlaceholder.Index = ComponentParts.Count;
                _newComponentPartPlaceholder.IsNewItem = true;
            }
        }

        internal void AddItem()
        {
            AddItem(ComponentParts.Count + 1);
        }

        /// <summary>
        /// Each new row starts with no part and quantity 1, and copies the component and system ids
        /// current at creation time. RefreshInputText(false) initializes the text silently before
        /// the row is added to the collection.
        /// </summary>
        internal void AddItem(int index)
        {
            var comp = new ComponentPartViewModel(this);
            comp.Index = index;
            comp.Part = null;
            comp.Quantity = 1;
            comp.ComponentId = ComponentId;
            comp.SystemId = parentConfigurator.SystemId;
            comp.RefreshInputText(raisePropertyChanged: false);
            ComponentParts.Add(comp);
        }

        public void UpdateComponentCapabilities()
        {
            ComponentCanHaveSpacedParts = ComponentTypes.ComponentCanHaveSpacedParts(ComponentId);
            CanHaveLengthAdjustments = ComponentTypes.ComponentCanHaveLengthAdjustments(ComponentId);
        }
    }

}
