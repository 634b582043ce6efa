/*
 * Chooses a WPF style for each item: a PartLineItem whose IsObsolete flag is set gets
 * ObsoleteTextStyle, and any other item gets null, which leaves its default style.
 */
using System.Windows;
using System.Windows.Controls;
using FendeVio.Entities;

namespace FendeVio.Controls.Parts
{
    public class PartNumberStyleSelector : StyleSelector
    {

        public override System.Windows.Style SelectStyle(object item, DependencyObject container)
        {
            if (item is PartLineItem)
            {
                if ((item as PartLineItem).IsObsolete)
                {
                    return ObsoleteTextStyle;
                }
                else
                {
                    return null;
                }
            }
            return null;
        }

        public System.Windows.Style NormalTextStyle
        {
            get;
            set;
        }
        /// <summary>
        /// If this is never assigned, obsolete parts also get null and look like every other row.
        /// </summary>
        public System.Windows.Style ObsoleteTextStyle
        {
            get;
            set;
        }
    }
}
