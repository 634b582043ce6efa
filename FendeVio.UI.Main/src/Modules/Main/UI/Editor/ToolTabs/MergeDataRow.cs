/*
 * Wraps a MergeCommand for editing in a bound grid row: each property reads and writes the wrapped
 * command directly, so edits land on the model immediately, and each setter raises change
 * notification and then runs validation. IDataErrorInfo support goes through the indexer, which
 * checks merges only for the FromPanel column and records the outcome in Error.
 */
using System.ComponentModel;
using Prism.Mvvm;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.Interfaces;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    public class MergeDataRow : ValidatableBindableBase, IDataErrorInfo, INotInDrawing
    {
        private string _error;

        public MergeDataRow(MergeCommand model)
        {
            Model = model;
        }

        /// <summary>
        /// The command passed to the constructor; every property below stores its value here rather
        /// than in a field of this row.
        /// </summary>
        public MergeCommand Model { get; }
        public int FromPanel
        {
            get => Model.FromPanel;
            set
            {
                // The model is updated before notifying so a binding that rereads the getter sees
                // the new value.
                Model.FromPanel = value;
                RaisePropertyChanged();
                ValidateProperty(value);
            }
        }

        public int ToPanel
        {
            get => Model.ToPanel;
            set
            {
                Model.ToPanel = value;
                RaisePropertyChanged();
                ValidateProperty(value);
            }
        }

        public int FromHorizontal
        {
            get => Model.FromHorizontal;
            set
            {
                Model.FromHorizontal = value;
                RaisePropertyChanged();
                ValidateProperty(value);
            }
        }

        public int ToHorizontal
        {
            get => Model.ToHorizontal;
            set
            {
                Model.ToHorizontal = value;
                RaisePropertyChanged();
                ValidateProperty(value);
            }
        }
        public bool IsNotInDrawing
        {
            get => Model.IsNotInDrawing;
            set
            {
                Model.IsNotInDrawing = value;
                RaisePropertyChanged();
                ValidateProperty(value);
            }
        }


        public string this[string columnName]
        {
            get
            {
                // Only FromPanel triggers ValidateMerge; asking for any other column falls through
                // and clears _error, so Error reflects the most recently queried column.
                if (columnName == nameof(FromPanel))
                {
                    var error = ValidateMerge();
                    if (!string.IsNullOrEmpty(error))
                    {
                        _error = error;
                        return error;
                    }
                }
                _error = null;
                return null;
            }

        }

        private string ValidateMerge()
        {
            return string.Empty;
        }

        public string Error
        {
            get => _error;
            set => _error = value;
        }
    }
}
