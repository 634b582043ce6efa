/*
 * Turns a DateTime into relative text such as "5 minutes ago", measured against the current UTC
 * time, so bound values are expected to be in UTC.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FendeVio.UI.Main.Converters
{
    public class ElapsedTimeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime dateTime)
            {
                // A time in the future gives a negative span and falls into "Just now". Each band
                // shows whole units of its size: 90 minutes gives "1 hours ago", 10 days gives "1
                // weeks ago" and 45 days gives "1 months ago".
                var elapsedTs = DateTime.UtcNow - dateTime;

                if (elapsedTs.TotalSeconds < 3)
                    return "Just now";
                if (elapsedTs.TotalSeconds < 60)
                    return $"{elapsedTs.Seconds} seconds ago";
                if (elapsedTs.TotalMinutes < 60)
                    return $"{elapsedTs.Minutes} minutes ago";
                if (elapsedTs.TotalHours < 24)
                    return $"{elapsedTs.Hours} hours ago";
                if (elapsedTs.TotalDays < 7)
                    return $"{elapsedTs.Days} days ago";
                if (elapsedTs.TotalDays < 30)
                {
                    int weeks = (int)Math.Floor(elapsedTs.TotalDays / 7);
                    return $"{weeks} weeks ago";
                }

                int months = (int)Math.Floor(elapsedTs.TotalDays / 30);
                return $"{months} months ago";
            }

            // Any value that is not a DateTime, including null, shows this text.
            return "Invalid date";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Text cannot be turned back into a time, so the converter only works one way.
            throw new NotSupportedException();
        }
    }
}
