/*
 * Provides a shared base view model for editor tool tabs. It tracks whether the active job can be
 * edited, the fraction or decimal display preference, the active elevation and its punched-opening
 * flag. Activate publishes the tab's activation and hint, subscribes to elevation,
 * elevation-metadata and drawing-finished events, and sets an error scope keyed by the instance.
 * Deactivate removes those subscriptions, clears the scope and marks the tab inactive, so the two
 * calls are meant to run as a pair. Subclasses react through the virtual hooks, and two static
 * helpers test whether keyboard focus sits inside a given control.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ToastNotifications;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using FendeVio.UI.Common.Helpers;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    public abstract class ActiveToolViewModel : ActionExecutorBindableBase,  IToolTabHost, INavigationAware, IActiveAware, IToasterAware
    {
        protected readonly ILocalUserSettingsService _localUserSettingsService;
        protected readonly IAppService _appService;
        protected readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Optional; when it is null, RefreshErrorScope returns at once and Deactivate's ClearScope
        /// call is skipped.
        /// </summary>
        protected readonly IErrorContext? _errorContext;

        private bool _isPunchedOpening;
        private bool _isFraction;
        private bool _isActive;

        /// <summary>
        /// Sent in the payload of both ToolTabActivatedEvent in Activate and ForceShowHintEvent in
        /// ShowHint, so it should be set before those calls.
        /// </summary>
        public string? HintMessage { get; set; }
        protected IEditorPermissionContext EditorPermissionContext { get; }
        /// <summary>
        /// Read live from the permission context; change notifications for it and IsReadOnly come
        /// only from OnActiveJobPermissionChangedInternal.
        /// </summary>
        public bool IsEditable => EditorPermissionContext.CanEditActiveJob;
        public bool IsReadOnly => !IsEditable;

        public ActiveToolViewModel(ILocalUserSettingsService localUserSettingsService, IEventAggregator eventAggregator, IAppService appService, IEditorPermissionContext editorPermissionContext, IErrorContext? errorContext = null)
        {
            _localUserSettingsService = localUserSettingsService;
            _eventAggregator = eventAggregator;
            _appService = appService;
            EditorPermissionContext = editorPermissionContext;
            _errorContext = errorContext;
            // The handler raises IsEditable and IsReadOnly notifications first and then calls the
            // virtual OnActiveJobPermissionChanged, so overrides see the new values.
            EditorPermissionContext.ActiveJobChanged += OnActiveJobPermissionChangedInternal;
            // IsFraction starts true only when the loaded setting's string form equals "Fraction";
            // any other value starts the tab in decimal mode.
            IsFraction = _localUserSettingsService.LoadLocalSetting("fractionSetting", "Fraction").ToString() == "Fraction" ? true : false;
            // Subscribed once for the instance's lifetime, not in Activate, so IsFraction follows
            // broadcast changes even while the tab is inactive.
            _eventAggregator.GetEvent<FractionDecimalChangedEvent>().Subscribe(IsFractionHandler);
        }
        private void OnActiveJobPermissionChangedInternal(object? sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(IsEditable));
            RaisePropertyChanged(nameof(IsReadOnly));
            OnActiveJobPermissionChanged();
        }

        protected virtual void OnActiveJobPermissionChanged() { }

        public ElevationWrapper? ActiveElevation { get; set; }
        /// <summary>
        /// Not cached: each read goes to the app service, which is why Activate and the elevation
        /// handlers raise its change notification by hand.
        /// </summary>
        public ElevationMetadata? ElevationMetadata => _appService?.CurrentElevationMetadata;

        public bool IsPunchedOpening 
        { 
            get => _isPunchedOpening;
            set => SetProperty(ref _isPunchedOpening, value);
        }

        public bool IsFraction
        {
            get => _isFraction;
            set => SetProperty(ref _isFraction, value);
        }

        private void IsFractionHandler(bool value)
        {
            IsFraction = value;
        }

        /// <summary>
        /// Undoes exactly the three subscriptions made in Activate; IsActive is cleared last, so
        /// IsActiveChanged listeners run after unsubscribing and clearing the scope.
        /// </summary>
        public virtual void Deactivate()
        {
            _eventAggregator.GetEvent<ActiveElevationMetadataChangedEvent>().Unsubscribe(OnActiveElevationMetadataChanged);
            _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Unsubscribe(OnActiveElevationChanged);
            _eventAggregator.GetEvent<DrawingFinishedEvent>().Unsubscribe(OnDrawingFinished);
            _errorContext?.ClearScope(this);
            IsActive = false;
        }

        /// <summary>
        /// IsActive is set before the activation event is published. If the app service has no
        /// active elevation, IsPunchedOpening keeps whatever value it held before.
        /// </summary>
        public virtual void Activate()
        {
            IsActive = true;
            _eventAggregator.GetEvent<ToolTabActivatedEvent>().Publish(new ToolTabActivatedEventArgs { ActiveToolTab = this, HintMessage = this.HintMessage });
            ActiveElevation = _appService.ActiveElevation;
            if (ActiveElevation != null)
            {
                IsPunchedOpening = ActiveElevation.IsPunchOpening;
            }
            _eventAggregator.GetEvent<ActiveElevationMetadataChangedEvent>().Subscribe(OnActiveElevationMetadataChanged);
            _eventAggregator.GetEvent<ActiveElevationChangedEvent>().Subscribe(OnActiveElevationChanged);
            _eventAggregator.GetEvent<DrawingFinishedEvent>().Subscribe(OnDrawingFinished);
            RaisePropertyChanged(nameof(ElevationMetadata));
            RefreshErrorScope();
        }

        /// <summary>
        /// With a null wrapper, ActiveElevation becomes null but IsPunchedOpening keeps its old
        /// value and no ElevationMetadata notification is raised; the error scope is still
        /// refreshed.
        /// </summary>
        public virtual void OnActiveElevationChanged(ElevationWrapper elevationWrapper)
        {
            ActiveElevation = elevationWrapper;
            if (ActiveElevation != null)
            {
                IsPunchedOpening = ActiveElevation.IsPunchOpening;
                RaisePropertyChanged(nameof(ElevationMetadata));
            }
            RefreshErrorScope();
        }

        protected void RefreshErrorScope()
        {
            if (_errorContext == null)
            {
                return;
            }

            // The scope is keyed by this instance, labelled with the runtime type name, and filled
            // from the overridable BuildErrorScopeData; Deactivate clears it with the same key.
            _errorContext.SetScope(
                this,
                GetType().Name,
                BuildErrorScopeData());
        }

        /// <summary>
        /// Overrides can add entries; the base version holds only "ToolTab" mapped to the concrete
        /// type name.
        /// </summary>
        protected virtual IReadOnlyDictionary<string, object?> BuildErrorScopeData()
        {
            return new Dictionary<string, object?>
            {
                ["ToolTab"] = GetType().Name
            };
        }

        protected virtual void OnActiveElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
        {
            RaisePropertyChanged(nameof(ElevationMetadata));
        }

        protected virtual void OnElevationMetadataUpdated(ElevationMetadata newMetadata)
        {

        }

        public virtual void OnDrawingFinished(DrawingFinishedEventArgs args)
        {
            
        }

        /// <summary>
        /// Sends the same payload as activation, but through ForceShowHintEvent, so a hint can be
        /// shown again without reactivating the tab.
        /// </summary>
        public void ShowHint()
        {
            _eventAggregator.GetEvent<ForceShowHintEvent>().Publish(new ToolTabActivatedEventArgs { ActiveToolTab = this, HintMessage = this.HintMessage });
        }

        public void HideHint()
        {
            _eventAggregator.GetEvent<ForceHideHintEvent>().Publish();
        }

        public bool IsActive 
        { 
            get
            {
                return _isActive;
            }
            set
            {
                SetProperty<bool>( ref _isActive, value);
                // Raised on every assignment, even when SetProperty found the value unchanged.
                IsActiveChanged?.Invoke(this, new EventArgs());
            }
        }

        // Toasters
        public Notifier? Toaster { get; set; }
        public Notifier? QuickToaster { get; set; }
        public Notifier? ToasterQuickTip { get; set; }


        public event EventHandler? IsActiveChanged;

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            
        }

        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Returns true when nothing has keyboard focus, when no control is given, or when the
        /// focused element is outside the control's visual tree. For example, focus in a text box
        /// inside the control returns false.
        /// </summary>
        public static bool ShouldClearSelectionOnLostFocus(DependencyObject? control)
        {
            var focusedElement = Keyboard.FocusedElement as DependencyObject;
            return focusedElement == null || control == null || !IsDescendantOf(focusedElement, control);
        }

        public static bool IsDescendantOf(DependencyObject? child, DependencyObject? parent)
        {
            // The walk starts at the child itself, so a child equal to the parent counts as a
            // descendant.
            for (var current = child; current != null; current = VisualTreeHelper.GetParent(current))
            {
                if (ReferenceEquals(current, parent))
                {
                    return true;
                }
            }

            return false;
        }
    }
    public class AlternateSelectionEventArgs : EventArgs
    {
        public AlternateSelectionEventArgs(List<object> selectedObjects)
        {
            // Copies the caller's list, so later changes to that list do not affect
            // SelectedObjects.
            SelectedObjects = new List<object>(selectedObjects);
        }
        public List<object> SelectedObjects { get; }
    }
}
