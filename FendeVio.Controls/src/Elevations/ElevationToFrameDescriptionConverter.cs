using System;
using System.Globalization;
using System.Windows.Data;
using FendeVio.Entities;

namespace FendeVio.Controls.Elevations {
    /// <summary>
    /// Produces display text only; a CutListOnly elevation has no frame, so it is reported as not
    /// applicable before the frame is read.
    /// </summary>
    public class ElevationToFrameDescriptionConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var elevationModel = value as ElevationModel;
            if (elevationModel == null) {
                return "Error converting value";
            }

            if (elevationModel.Type == ElevationType.CutListOnly) {
                return "N/A (Basic Cut List)";
            }

            var framingSystem = elevationModel.Frame;
            if (framingSystem == null) {
                return "ERROR: Issue loading frame info";
            }

            // For example frame 12 described as "Storefront" shows "Frame 12: Storefront".
            return $"Frame {framingSystem.OriginalFrameId}: {framingSystem.Description}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
