/*
 * Exposes the door frame assembly's Profile and Reveal for editing on top of the shared assembly
 * view model. Both constructors give the base a DoorFrameAssembly, and the property casts rely on
 * that.
 */
using DoorFrameComponent = FendeVio.Models.Assemblies.DoorFrameAssembly;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.Assemblies
{
    public class DoorFrameComponentViewModel : AssemblyViewModelBase
    {

        public DoorFrameComponentViewModel()
            : base(new DoorFrameComponent())
        {
        }

        public DoorFrameComponentViewModel(DoorFrameComponent assembly)
            : base(assembly)
        {
        }

        public double Profile
        {
            get
            {
                // Model is typed as AssemblyBase, so the frame-specific value is read through a
                // cast that throws if the model is of another type.
                return ((DoorFrameComponent)this.Model).Profile;
            }
            set
            {
                ((DoorFrameComponent)this.Model).Profile = value;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(Profile), value);
            }
        }

        public double? Reveal
        {
            get
            {
                return ((DoorFrameComponent)this.Model).Reveal;
            }
            // Null is a valid Reveal and is passed to validation like any other value.
            set
            {
                ((DoorFrameComponent)this.Model).Reveal = value;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(Reveal), value);
            }
        }
    }
}
