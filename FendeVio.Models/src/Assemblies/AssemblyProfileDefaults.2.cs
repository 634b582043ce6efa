/*
 * Supplies the profile depth for an assembly type. Types that IsStop lists get a fixed one-inch
 * profile, or 25.4 mm in metric. Every other type keeps the component default that the caller
 * passes in.
 */
namespace FendeVio.Models.Assemblies {
    /// <summary>
    /// Numeric defaults for assembly/sash profile that aren't
    /// from the Component Manager config file.
    /// </summary>
    public static class AssemblyProfileDefaults {

        public const double StopProfileInches      = 1.0;
        /// <summary>
        /// 25.4 mm equals one inch, so both constants describe the same size.
        /// </summary>
        public const double StopProfileMillimetres = 25.4; // == 1"

        public static bool IsStop(AssemblyType type) {
            switch (type) {
                case AssemblyType.InteriorStop:        // 12
                case AssemblyType.GuardRailStop:       // 104
                case AssemblyType.HorizontalGuardStop: // 105
                case AssemblyType.ShoeRail:            // 106
                case AssemblyType.SpindlesVerticalRodsSeparate: // 107
                case AssemblyType.RadiusStop90:        // 112
                case AssemblyType.RadiusStop180:       // 113
                case AssemblyType.SsgStop:             // 200
                case AssemblyType.GlassStop:           // 300
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A GlassStop in a metric job returns 25.4 whatever componentDefaultProfile is, while a
        /// Head returns componentDefaultProfile unchanged.
        /// </summary>
        public static double For(AssemblyType type, double componentDefaultProfile, bool isMetric) {
            if (!IsStop(type)) return componentDefaultProfile;
            return isMetric ? StopProfileMillimetres : StopProfileInches;
        }
    }
}
