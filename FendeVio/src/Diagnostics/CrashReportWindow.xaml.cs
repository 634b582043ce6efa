/*
 * Modal dialog that shows the number of pending crash reports, the newest crash time and their
 * total size. Each of the four buttons sets Choice and closes the window, and the caller reads
 * Choice after ShowDialog returns.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.App.Diagnostics;

public partial class CrashReportWindow : Window
{
    public CrashReportChoice Choice { get; private set; }

    public CrashReportWindow(int reportCount, DateTime mostRecentCrashUtc, long totalSizeBytes)
    {
        InitializeComponent();

        ReportCountText.Text = reportCount.ToString(CultureInfo.InvariantCulture);
        // A default DateTime shows "Unknown". Any other value is converted to local time and shown
        // with the current culture's "f" full date and short time pattern.
        MostRecentText.Text = mostRecentCrashUtc == default
            ? "Unknown"
            : mostRecentCrashUtc.ToLocalTime().ToString("f", CultureInfo.CurrentCulture);
        TotalSizeText.Text = FormatSize(totalSizeBytes);
    }

    /// <summary>
    /// Uses one optional decimal place. For example, 500 gives "500 bytes", 1536 gives "1.5 KB" and
    /// 5,000,000 gives "4.8 MB", since 5,000,000 / 1,048,576 ≈ 4.77.
    /// </summary>
    private static string FormatSize(long bytes)
    {
        if (bytes >= 1024 * 1024)
        {
            return $"{bytes / (1024.0 * 1024.0):0.#} MB";
        }

        if (bytes >= 1024)
        {
            return $"{bytes / 1024.0:0.#} KB";
        }

        return $"{bytes} bytes";
    }

    private void Send_Click(object sender, RoutedEventArgs e)
    {
        Choice = CrashReportChoice.Send;
        Close();
    }

    private void NotThisTime_Click(object sender, RoutedEventArgs e)
    {
        Choice = CrashReportChoice.NotThisTime;
        Close();
    }

    private void DontAskForAWeek_Click(object sender, RoutedEventArgs e)
    {
        Choice = CrashReportChoice.DontAskForAWeek;
        Close();
    }

    private void DontAskAgain_Click(object sender, RoutedEventArgs e)
    {
        Choice = CrashReportChoice.DontAskAgain;
        Close();
    }
}
