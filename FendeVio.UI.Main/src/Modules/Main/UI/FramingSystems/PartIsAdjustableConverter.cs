using System;
using System.Globalization;
using System.Windows.Data;

using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.FramingSystems;

/// <summary>
/// Converts a Part to a boolean indicating whether it's adjustable (Field or Both). Returns true if Field or Both, false otherwise.
/// </summary>
public class PartIsAdjustableConverter : IValueConverter
{
  public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
  {
    // Anything that is not a Part, including null, counts as not adjustable.
    if(value is not Part part)
      return false;

    // Parts with Field or Both handling are adjustable
    return part.Handling == PartHandling.Both || part.Handling == PartHandling.Field;
  }

  /// <summary>
  /// One-way only; a two-way binding that writes back will throw.
  /// </summary>
  public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
