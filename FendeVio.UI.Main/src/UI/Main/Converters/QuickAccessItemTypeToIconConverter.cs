/*
 * Maps a quick access item type to the icon shown for it in one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ValvoTec.Controls.Icons;
using FendeVio.Models;

namespace FendeVio.UI.Main.Converters
{
    public class QuickAccessItemTypeToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is QuickAccessItemType quickAccessItemType)
            {
                // Types without an explicit icon, and values that are not a QuickAccessItemType at
                // all, fall back to AcceptOne.
                return quickAccessItemType switch
                {
                    QuickAccessItemType.Client => PathIconKind.UserList,
                    QuickAccessItemType.Job => PathIconKind.Drafting,
                    QuickAccessItemType.JobElevations => PathIconKind.DraftingArchitecture,
                    _ => PathIconKind.AcceptOne
                };
            }

            return PathIconKind.AcceptOne;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An icon cannot be mapped back to a type, so a two-way binding throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
