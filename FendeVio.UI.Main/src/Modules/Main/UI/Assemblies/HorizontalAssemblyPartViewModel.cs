/*
 * Binds a horizontal assembly part and adds its joint-hole-pattern flag to the base part view
 * model.
 */
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.Assemblies
{
    public class HorizontalAssemblyPartViewModel : FramingSystems.AssemblyPartViewModel
    {
        private HorizontalAssemblyPart _model;

        public HorizontalAssemblyPartViewModel()
        {
        }

        /// <summary>
        /// Hides the base Model with the narrower type. The setter stores the part in both places,
        /// so base members and this class work on the same object.
        /// </summary>
        public new HorizontalAssemblyPart Model
        {
            get { return this._model; }
            set
            {
                this._model = value;
                base.Model = value;
            }
        }

        public bool UseForJointHolePatterns
        {
            get
            {
                return this.Model.UseForJointHolePatterns;
            }
            set
            {
                // Setting an unchanged value skips notification and validation.
                if (this.Model.UseForJointHolePatterns != value)
                {
                    this.Model.UseForJointHolePatterns = value;
                    this.RaisePropertyChanged();
                    this.ValidatePropertyAndRaiseErrors(nameof(UseForJointHolePatterns));
                }
            }
        }
    }
}
