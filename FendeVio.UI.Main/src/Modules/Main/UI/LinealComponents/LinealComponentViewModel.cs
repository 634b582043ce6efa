/*
 * Edits a LinealComponent. It builds a Parts collection of row view models from the model's parts
 * and keeps a blank entry row at the end. Id and Type write straight to the model and validate on
 * each set. Row edits stay in the view models until UpdateModel rebuilds the model's part list.
 */
using FendeVio.Models;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendeVio.Modules.Main.UI.LinealComponents
{
    public class LinealComponentViewModel : ValidatableBindableBase
    {
        #region Constructor

        public LinealComponentViewModel(LinealComponentType type)
            : this(new LinealComponent { Type = type })
        {
        }

        public LinealComponentViewModel(LinealComponent model)
        {
            // A null model throws at once.
            Model = model ?? throw new ArgumentNullException(nameof(model));
            Parts = new ObservableCollection<LinealComponentPartViewModel>(model.Parts.Select(p => new LinealComponentPartViewModel(p)));

            // Always add a blank part row at the end
            if (Parts.Count == 0 || Parts.Last().PartNumber != null)
            {
                // The initial blank row starts at quantity 1, set through the validating setter.
                // Rows added by the control's selection handler get no such preset.
                Parts.Add(new LinealComponentPartViewModel { Quantity = 1 });
            }
        }

        #endregion

        #region Properties

        public LinealComponent Model { get; set; }

        public string Id
        {
            get => Model.Id;
            set
            {
                Model.Id = value;
                RaisePropertyChanged(nameof(Id));
                ValidateProperty(nameof(Id), value);
            }
        }

        public LinealComponentType Type
        {
            get => Model.Type;
            set
            {
                Model.Type = value;
                RaisePropertyChanged(nameof(Type));
                ValidateProperty(nameof(Type), value);
            }
        }

        public ObservableCollection<LinealComponentPartViewModel> Parts { get; set; }

        #endregion

        #region Public Methods

        public void UpdateModel()
        {
            // Keeps only rows with an assigned Part and puts their Model objects, the same
            // references, into a new list. Blank entry rows are dropped.
            Model.Parts = new List<LinealPart>(Parts.Where(ap => ap.Part != null).Select(ap => ap.Model));
        }

        #endregion
    }
}
