using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FendeVio.Models.Commands
{
    public class SpliceCommand : ElevationCommand
    {
        public SpliceCommand()
        {
            CommandName = "SpliceCommand";

            Selection = new List<int>();
            // Selection is created empty here, so IsMemberNumberSelected does not hit a null list
            // after construction.
            SpliceGlazingAdaptor = false;
        }

        public SpliceType Type { get; set; }
        public List<int> Selection { get; set; }
        public double SplicePosition { get; set; }
        public bool UsePosition { get; set; }
        public bool? SpliceFaceCovers { get; set; }
        public bool? SplicePressurePlates { get; set; }
        public bool? SpliceBackMembers { get; set; }
        public bool SpliceGlazingAdaptor { get; set; }
        public bool IsAutomaticallyGenerated { get; set; }

        public RelativeLocation[] RelativeLocations { get; set; }

        /// <summary>
        /// Returns true when the vertical number appears anywhere in Selection.
        /// </summary>
        public bool IsMemberNumberSelected(int verticalNumber)
        {
            return Selection.Any(s => s == verticalNumber);
        }
    }

    /// <summary>
    /// T is a value between 0 and 1 where 0 means the relative piece is to the left, 1 means the relative piece is to the right, and 0.5 means in the middle relative to the target
    /// </summary>
    public record RelativeLocation(RelativeLocationTarget Target, double TargetNumber, double T)
    {
        public override string ToString()
        {
            var sb = new StringBuilder();

            // The label uses exact comparisons. Any T other than 0, 0.5 or 1 gets no position
            // prefix, so 0.25 prints only "Panel #n".
            if (T == 0.5)
                sb.Append("Center of ");
            else if (T == 0)
                sb.Append("Left of ");
            else if (T == 1)
                sb.Append("Right of ");

            // Any target other than Panel is labelled as a vertical.
            sb.Append(Target == RelativeLocationTarget.Panel ? "Panel #" : "Vertical #");
            sb.Append(TargetNumber);

            return sb.ToString();
        }
    }
}
