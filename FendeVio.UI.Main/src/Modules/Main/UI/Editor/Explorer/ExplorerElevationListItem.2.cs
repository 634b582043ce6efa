/*
 * Wraps an Elevation for display in the explorer list. It exposes the elevation's code, name, type
 * and an optional id prefix as bindable properties that refresh when the model or the prefix flag
 * changes.
 */
using Prism.Mvvm;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    public class ExplorerElevationListItem : BindableBase
    {
        private Elevation? _model;
        private bool _showIdPrefix;

        public ExplorerElevationListItem(Elevation elevation)
        {
            Model = elevation;
        }

        public Elevation? Model
        {
            get => _model;
            set
            {
                // The derived properties are raised even when SetProperty reports no change, so
                // reassigning the same model still refreshes them. IdDisplay is refreshed only
                // through ShowIdPrefix.
                SetProperty(ref _model, value);
                RaisePropertyChanged(nameof(Mark));
                RaisePropertyChanged(nameof(Description));
                RaisePropertyChanged(nameof(HasDescription));
                RaisePropertyChanged(nameof(Type));
            }
        }

        public bool ShowIdPrefix
        {
            get => _showIdPrefix;
            set
            {
                if (SetProperty(ref _showIdPrefix, value))
                {
                    RaisePropertyChanged(nameof(IdDisplay));
                }
            }
        }

        public string Mark => Model.Code;

        public string IdDisplay => ShowIdPrefix ? $"[{Model.Id}] " : string.Empty;

        public string Description => Model.Name;

        /// <summary>
        /// False when the name is blank or just repeats the code, for example code "A1" with name
        /// "A1".
        /// </summary>
        public bool HasDescription => !string.IsNullOrWhiteSpace(Description) && Description != Mark;

        public ElevationTypesEnum Type => Model.ElevationType;
    }
}
