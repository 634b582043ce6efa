/*
 * Binds a vertical assembly part and adds flags for horizontal screws received from the left and
 * from the right to the base part view model. The typed Model is mirrored into the base Model.
 */
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.Assemblies
{
    public class VerticalAssemblyPartViewModel : FramingSystems.AssemblyPartViewModel
    {
        private VerticalAssemblyPart _model;

        public VerticalAssemblyPartViewModel()
        {
        }

        /// <summary>
        /// Setting this also points the hidden base Model at the same part, so the factory's object
        /// initialiser updates both.
        /// </summary>
        public new VerticalAssemblyPart Model
        {
            get { return this._model; }
            set
            {
                this._model = value;
                base.Model = value;
            }
        }

        public bool ReceivesHorizontalScrewsFromTheLeft
        {
            get
            {
                return this.Model.ReceivesHorizontalScrewsFromTheLeft;
            }
            set
            {
                // Only a real change writes the model, raises notification and validates. Setting
                // the same value does nothing.
                if (this.Model.ReceivesHorizontalScrewsFromTheLeft != value)
                {
                    this.Model.ReceivesHorizontalScrewsFromTheLeft = value;
                    this.RaisePropertyChanged();
                    this.ValidatePropertyAndRaiseErrors(nameof(ReceivesHorizontalScrewsFromTheLeft));
                }
            }
        }

        public bool ReceivesHorizontalScrewsFromTheRight
        {
            get
            {
                return this.Model.ReceivesHorizontalScrewsFromTheRight;
            }
            set
            {
                // Uses the same guard as the left-hand flag and is checked on its own,
                // independently of it.
                if (this.Model.ReceivesHorizontalScrewsFromTheRight != value)
                {
                    this.Model.ReceivesHorizontalScrewsFromTheRight = value;
                    this.RaisePropertyChanged();
                    this.ValidatePropertyAndRaiseErrors(nameof(ReceivesHorizontalScrewsFromTheRight));
                }
            }
        }
    }
}
