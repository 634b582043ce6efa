/*
 * Wraps one UpdateAssemblyCommand as a grid row. It exposes the chosen AssemblyId, which writes
 * straight into the command, and the list of assemblies that may be chosen. It also gives a
 * readable type label and a location text built from the command and the elevation metadata.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Prism.Mvvm;

using FendeVio.Core.Metadata;
using FendeVio.Models.Assemblies;
using FendeVio.Models.Commands;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Assembly
{
    public class UpdateAssemblyWrapper : ValidatableBindableBase, IDataErrorInfo
    {
        /// <summary>
        /// The selectable assemblies are copied into a new observable collection; the command and
        /// metadata are kept as given.
        /// </summary>
        public UpdateAssemblyWrapper(UpdateAssemblyCommand command, List<ElevationCommand> elevationCommands, ElevationMetadata elevationMetadata, List<AssemblyBase> selectableAssemblies)
        {
            this.Model = command;
            this.ElevationCommands = elevationCommands;
            this.ElevationMetadata = elevationMetadata;
            SelectableAssemblies = new ObservableCollection<AssemblyBase>(selectableAssemblies);
        }

        public string AssemblyId
        {
            get { return Model.AssemblyId; }
            // Every assignment writes into Model, raises change notification and validates, even
            // when the value is unchanged.
            set
            {
                Model.AssemblyId = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(AssemblyId), value);
            }
        }

        private ObservableCollection<AssemblyBase> _selectableAssemblies;
        public ObservableCollection<AssemblyBase> SelectableAssemblies
        {
            get => _selectableAssemblies;
            set
            {
                SetProperty(ref _selectableAssemblies, value);
                RaisePropertyChanged();
            }
        }
        public ElevationMetadata ElevationMetadata { get; set; }

        public List<ElevationCommand> ElevationCommands { get; set; }

        public UpdateAssemblyCommand Model { get; set; }

        public string Id => Model.Id;

        /// <summary>
        /// Maps the command type to a display label. ExtentionMember shows as "Horizontal", and any
        /// type not listed, such as Horizontal, shows "Error".
        /// </summary>
        public string Type
        {
            get
            {
                if (Model.Type == AssemblyType.LeftJamb) return "Left Jamb";
                if (Model.Type == AssemblyType.RightJamb) return "Right Jamb";
                if (Model.Type == AssemblyType.LeftDoorJamb) return "Left Door Jamb";
                if (Model.Type == AssemblyType.RightDoorJamb) return "Right Door Jamb";
                if (Model.Type == AssemblyType.ExtentionMember) return "Horizontal";
                if (Model.Type == AssemblyType.Vertical) return "Vertical";
                if (Model.Type == AssemblyType.Head) return "Head";
                if (Model.Type == AssemblyType.Sill) return "Sill";
                if (Model.Type == AssemblyType.DoorHeader) return "Door Header";
                if (Model.Type == AssemblyType.TransomHeader) return "Transom Header";

                return "Error";
            }
        }

        public bool IsNotInDrawing => Model.IsNotInDrawing;

        /// <summary>
        /// Builds the row's location text from MetaColumnNumber. For ExtentionMember it finds the
        /// first horizontal across all metadata panels with the same ParentCommandId. For example,
        /// column 2 and Y 48 gives Horizontal 2 at 48". Missing metadata, no matching horizontal,
        /// or an unlisted type gives an empty string.
        /// </summary>
        public string SelectionText
        {
            get
            {
                switch (Model.Type)
                {
                    case AssemblyType.LeftJamb:
                        return $"Vertical {Model.MetaColumnNumber}";
                    case AssemblyType.RightJamb:
                        return $"Vertical {Model.MetaColumnNumber}";
                    case AssemblyType.LeftDoorJamb:
                        return $"Door at {Model.MetaColumnNumber}";
                    case AssemblyType.RightDoorJamb:
                        return $"Door at {Model.MetaColumnNumber}";
                    case AssemblyType.ExtentionMember:
                        if (ElevationMetadata != null)
                        {
                            var horizontal = ElevationMetadata.Panels.SelectMany(x => x.Horizontals)
                                .ToList().FirstOrDefault(x=> x.ParentCommandId == Model.ParentCommandId);
                            if (horizontal != null)
                            {
                                return $"Horizontal {Model.MetaColumnNumber} at {horizontal.Y}\"";
                            }
                        }
                        break;
                    case AssemblyType.Vertical:
                        return $"Vertical {Model.MetaColumnNumber}";
                    case AssemblyType.Head:
                        return $"Head {Model.MetaColumnNumber}";
                    case AssemblyType.Sill:
                        return $"Sill {Model.MetaColumnNumber}";
                    case AssemblyType.DoorHeader:
                        return $"Door at {Model.MetaColumnNumber}";
                    case AssemblyType.TransomHeader:
                        return $"Door at {Model.MetaColumnNumber}";
                }
                return string.Empty;
            }
        }

        #region IDataErrorInfo

        /// <summary>
        /// Column errors are always reported as null through this interface.
        /// </summary>
        public string this[string columnName] => null;

        public string Error { get; set; }

        #endregion IDataErrorInfo
    }
}
