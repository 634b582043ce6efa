/*
 * Formats a DateTime as a coarse English "time ago" phrase measured against the local clock. It
 * picks the first matching band in order: under an hour, hours, days, weeks, then months.
 * Conversion is one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using FendeVio.Api.Models;

namespace FendeVio.UI.Main.UI.Vendors;
public class RelativeTimeConverter : IValueConverter
{
    #region Methods

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is DateTime lastSignin)
        {
            var timeSpan = DateTime.Now - lastSignin;
            // Anything under an hour reads "Just now", including a future time, because its span
            // is negative.
            if (timeSpan.TotalMinutes < 60) return "Just now";
            if (timeSpan.TotalHours < 24)
            {
                var hours = (int)Math.Floor(timeSpan.TotalHours);
                return $"{hours} hour{(hours == 1 ? "" : "s")} ago";
            }
            if (timeSpan.TotalDays < 7)
            {
                var days = (int)Math.Floor(timeSpan.TotalDays);
                return $"{days} day{(days == 1 ? "" : "s")} ago";
            }
            // Weeks cover 7 to 55 days. For example, 20 days floors to "2 weeks ago", and 55 days
            // gives "7 weeks ago".
            if (timeSpan.TotalDays < 56)
            {
                var weeks = (int)Math.Floor(timeSpan.TotalDays / 7);
                return $"{weeks} week{(weeks == 1 ? "" : "s")} ago";
            }
            // From 56 days on, a month averages 30.44 days, so 56 days gives 1.84, which floors to
            // "1 month ago".
            var months = (int)Math.Floor(timeSpan.TotalDays / 30.44);
            return $"{months} month{(months == 1 ? "" : "s")} ago";
        }
        return "Unknown";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    #endregion
}
