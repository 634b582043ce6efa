/*
 * Chooses the cell style for an error grid row from the row's display severity rather than its
 * original severity, so a silenced warning is drawn with the silenced look.
 */
using System.Windows;
using System.Windows.Controls;
using FendeVio.Core;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using Style = System.Windows.Style;

namespace FendeVio.Modules.Main.UI.Errors
{
    public class ErrorListCellStyleSelector : StyleSelector
    {
        public Style ErrorStyle { get; set; }
        public Style WarningStyle { get; set; }
        public Style SilencedStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is ValidationErrorRow entry)
            {
                // Error and Warning have their own styles; Silenced, and any other severity, fall
                // to SilencedStyle.
                if (entry.GridSeverity == ErrorSeverity.Error)
                    return ErrorStyle;
                else if (entry.GridSeverity == ErrorSeverity.Warning)
                    return WarningStyle;
                else
                    return SilencedStyle;
            }
            // Items that are not error rows get null, which leaves the grid's default style in
            // place.
            return null;
        }
    }
}
