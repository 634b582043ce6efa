using System;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// Helper class used when upgrading 'FramingSystem' entities to make sure their
    /// values make sense with the latest framing system model.
    /// </summary>
    public class FramingSystemUpdater
    {
        /// <summary>
        /// Older versions of IxbeFen used a fixed value of 1/8in when calculating
        /// the sill receptor thickness, so we use a constant here to represent that.
        /// </summary>
        private const double MINIMUM_SILL_RECEPTOR_THICKNESS_IN_OLDER_VERSIONS = 0.125;

        /// <summary>
        /// Updates the given 'FramingSystem' instance to make sure it's backwards-compatible
        /// with older versions of the software. 
        /// </summary>
        public void UpgradeIfNecessary(FramingSystem framingSystem)
        {
            // Runs every upgrade step in turn; each step must leave a system alone when it already
            // carries the newer data, since this may run on each open.
            UpgradeVerticalAdjustmentToIncludeSillReceptorTrim(framingSystem);
        }

        /// <summary>
        /// Updates the given 'FramingSystem' instance to make sure it has the
        /// 'VerticalTrimAtSillReceptor' initialized correctly.
        /// </summary>
        private static void UpgradeVerticalAdjustmentToIncludeSillReceptorTrim(FramingSystem framingSystem)
        {
            // Null marks a record saved before the property existed; any stored value, including
            // zero, is kept as is.
            double? trimAtSillReceptor = framingSystem.VerticalTrimAtSillReceptor;
            if (trimAtSillReceptor == null)
            {
                // When opening FramingSystems created on older versions, we add this new
                // property to make sure it reflects how it was calculated for older versions.
                framingSystem.VerticalTrimAtSillReceptor = CalculateVerticalTrimAtSillReceptorValueForNewerVersionsSupportingIt(framingSystem, trimAtSillReceptor);
            }
            else
            {
                // Writes back the value just read, so a stored trim is unchanged.
                framingSystem.VerticalTrimAtSillReceptor = trimAtSillReceptor;
            }
        }

        /// <summary>
        /// Calculates the new 'VerticalTrimAtSillReceptor' value based on data persisted
        /// on versions where this property didn't exist. This is needed for backwards-compatibility
        /// with FramingSystems saved back then.
        /// </summary>
        private static float CalculateVerticalTrimAtSillReceptorValueForNewerVersionsSupportingIt(FramingSystem framingSystem, double? trimAtSillReceptor)
        {
            // With no sill receptor, or when neither verticals nor wall jambs were adjusted, the
            // trim is zero.
            float latestVerticalTrimAtSillReceptorValue = 0.0f;
            if (framingSystem.HasSillReceptor)
            {
                // Only these adjustments made older versions shrink the verticals at the sill
                // receptor.
                bool wouldHaveShrunkOnOlderVersions = framingSystem.AdjustVerticals || framingSystem.AdjustWallJambs;
                if (wouldHaveShrunkOnOlderVersions)
                {
                    // The trim is the profile minus the vertical adjustment, raised to at least
                    // 1/8in and capped at the profile. Example: profile 0.5, adjustment 0.25 gives
                    // 0.25; adjustment 0.45 gives 0.05, raised to 0.125; a negative adjustment
                    // gives more than 0.5, capped to 0.5.
                    latestVerticalTrimAtSillReceptorValue = (float)Math.Min(Math.Max(MINIMUM_SILL_RECEPTOR_THICKNESS_IN_OLDER_VERSIONS, framingSystem.SillReceptorProfile - framingSystem.VerticalAdjustment), framingSystem.SillReceptorProfile);
                }
            }

            // Narrowed to float, so the double result may lose precision.
            return latestVerticalTrimAtSillReceptorValue;
        }
    }
}
