using System;
using Prism.Commands;
using Prism.Mvvm;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Labor
{
    /// <summary>
    /// Represents a merged view of a line item that can come from either the template
    /// or be a job-specific addition. This abstraction allows the same UI controls to
    /// work seamlessly with both sources.
    /// </summary>
    public class ElevationLaborLineItemViewModel : BindableBase
    {
        private string _label = string.Empty;
        private LaborCategory _category;
        private LaborApplication _application;
        private double? _minutes;
        private LaborLineItemState _lineItemState;
        private DelegateCommand _restoreCommand;
        private DelegateCommand _deleteCommand;

        public ElevationLaborLineItemViewModel()
        {
        }

        public string Label
        {
            get => _label;
            set => SetProperty(ref _label, value);
        }

        public LaborCategory Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }

        public LaborApplication Application
        {
            get => _application;
            set => SetProperty(ref _application, value);
        }

        /// <summary>
        /// The labor minutes for this line item. May be overridden per elevation.
        /// </summary>
        public double? Minutes
        {
            get => _minutes;
            set
            {
                // Any real change to the minutes on an untouched template item marks it
                // Overridden, while New and Deleted items keep their state.
                if (SetProperty(ref _minutes, value))
                {
                    RaisePropertyChanged(nameof(HasNegativeMinutes));
                    if (LineItemState == LaborLineItemState.Unmodified)
                    {
                        LineItemState = LaborLineItemState.Modified;
                    }
                }
            }
        }

        public bool HasNegativeMinutes =>
            Minutes.HasValue && Minutes.Value < 0;

        /// <summary>
        /// Every state except New comes from the template, including Deleted items.
        /// </summary>
        public bool IsTemplateItem => LineItemState != LaborLineItemState.Added;

        /// <summary>
        /// Original minutes loaded from the template before any per-elevation override.
        /// </summary>
        public double? OriginalMinutes { get; init; }

        public bool IsDeleted => LineItemState == LaborLineItemState.Excluded;

        public bool IsActive => LineItemState != LaborLineItemState.Excluded;

        /// <summary>
        /// A Deleted template item counts as overridden, so Restore can bring it back.
        /// </summary>
        public bool IsOverridden => IsTemplateItem && (LineItemState == LaborLineItemState.Modified || LineItemState == LaborLineItemState.Excluded);

        public LaborLineItemState LineItemState 
        { 
            get => _lineItemState; 
            set
            {
                if (SetProperty(ref _lineItemState, value))
                {
                    RaisePropertyChanged(nameof(IsDeleted));
                    RaisePropertyChanged(nameof(IsActive));
                    RaisePropertyChanged(nameof(IsOverridden));
                    RaisePropertyChanged(nameof(State));
                    _restoreCommand?.RaiseCanExecuteChanged();
                    _deleteCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        public string State => LineItemState.ToString();

        public string DeleteTooltip =>
            IsTemplateItem ? "Remove this line item (can be restored)" : "Delete this line item";

        /// <summary>
        /// A change of LineItemState raises CanExecuteChanged, so the enabled state follows the item.
        /// </summary>
        public DelegateCommand RestoreCommand => _restoreCommand ??=
            new DelegateCommand(Restore, CanRestore);

        private bool CanRestore() => IsTemplateItem && IsOverridden;

        /// <summary>
        /// The minutes must be set back before the state. Otherwise the Minutes setter would see
        /// Unmodified and switch the item straight back to Modified.
        /// </summary>
        private void Restore()
        {
            Minutes = OriginalMinutes;
            LineItemState = LaborLineItemState.Unmodified;
            OnRestored?.Invoke(this);
        }

        public DelegateCommand DeleteCommand => _deleteCommand ??=
            new DelegateCommand(Delete, CanDelete);

        private bool CanDelete() => !IsDeleted;

        /// <summary>
        /// A template item is only marked Deleted so it can be restored later. A New item keeps its
        /// state, and removing it is left to the OnDeleted handler.
        /// </summary>
        private void Delete()
        {
            if (IsTemplateItem)
                LineItemState = LaborLineItemState.Excluded;

            // This is raised for both kinds of item, after the state has changed.
            OnDeleted?.Invoke(this);
        }

        /// <summary>
        /// Called when the user deletes this line item.
        /// </summary>
        public Action<ElevationLaborLineItemViewModel> OnDeleted { get; set; }

        /// <summary>
        /// Called after this line item is restored to its original template state.
        /// </summary>
        public Action<ElevationLaborLineItemViewModel> OnRestored { get; set; }
    }
}
