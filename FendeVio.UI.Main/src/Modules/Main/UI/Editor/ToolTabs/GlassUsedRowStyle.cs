/*
 * Chooses a row style from whether a glass item is used in the active elevation, with both
 * candidate styles supplied from outside through settable properties.
 */
using System.Windows;
using System.Windows.Controls;
using FendeVio.Modules.Main.UI.Glass;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    public class GlassUsedRowStyle : StyleSelector
    {
        public Style IsUsedInActiveElevationStyle
        {
            get;
            set;
        }

        public Style IsNotUsedInActiveElevationStyle
        {
            get;
            set;
        }

        /// <summary>
        /// Items that are not a GlassProductWrapper get null, so no style is picked for them; a
        /// style property that was never set also yields null.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is GlassProductWrapper glassProductWrapper)
            {
                if (glassProductWrapper.IsUsedInActiveElevation)
                {
                    return IsUsedInActiveElevationStyle;
                }

                return IsNotUsedInActiveElevationStyle;
            }

            return null;
        }
    }
}
