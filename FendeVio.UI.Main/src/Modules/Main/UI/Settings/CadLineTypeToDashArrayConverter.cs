/*
 * One-way binding converter from a CadLineType to its preview dash array. Any other input,
 * including null, yields null, and ConvertBack throws, so bindings must not write back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FendeVio.Modules.Main.UI.Settings;

public sealed class CadLineTypeToDashArrayConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not FendeVio.Models.CadLineType t)
            return null;
        return CadLineTypeOption.DashArrayFor(t);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
