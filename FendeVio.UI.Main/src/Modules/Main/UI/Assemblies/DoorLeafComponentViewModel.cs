/*
 * Exposes the door leaf assembly's Profile and GlassBite for editing on top of the shared assembly
 * view model. Both constructors give the base a DoorLeafAssembly, and the property casts rely on
 * that.
 */
using DoorLeafComponent = FendeVio.Models.Assemblies.DoorLeafAssembly;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.Assemblies
{
    public class DoorLeafComponentViewModel : AssemblyViewModelBase
    {
        public DoorLeafComponentViewModel()
            : base(new DoorLeafComponent())
        {
        }

        public DoorLeafComponentViewModel(DoorLeafComponent assembly)
            : base(assembly)
        {
        }

        public double Profile
        {
            get
            {
                // Model is typed as AssemblyBase, so the leaf-specific value is read through a
                // cast that throws if the model is of another type.
                return ((DoorLeafComponent)this.Model).Profile;
            }
            set
            {
                ((DoorLeafComponent)this.Model).Profile = value;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(Profile), value);
            }
        }

        public double? GlassBite
        {
            get
            {
                return ((DoorLeafComponent)this.Model).GlassBite;
            }
            // Null is a valid GlassBite and is passed to validation like any other value.
            set
            {
                ((DoorLeafComponent)this.Model).GlassBite = value;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(GlassBite), value);
            }
        }
    }
}
