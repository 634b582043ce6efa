/*
 * An ItemsControl that wraps each item in a HoverHighlightContentControl, unless the item already
 * is one, and turns off the keyboard focus visual.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Reporting
{
    public class HoverHighlightItemsControl : ItemsControl
    {
        static HoverHighlightItemsControl()
        {
            // Overriding the metadata with a null default removes the dashed focus rectangle from
            // the whole list.
            FocusVisualStyleProperty.OverrideMetadata(typeof(HoverHighlightItemsControl),
                new FrameworkPropertyMetadata((object)null));
        }

        /// <summary>
        /// WPF calls this before GetContainerForItemOverride; returning true uses the item directly
        /// as its own container.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is HoverHighlightContentControl;
        }
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new HoverHighlightContentControl();
        }
    }
}
