/*
 * Code-behind for the sign-in view that hosts the WebView2 browser and reports its failures
 * through the error logger. When core initialization completes, it either subscribes to process
 * failures or reports the initialization error. A process failure is reported with its kind,
 * reason, exit code and frame details as extra context. A copy action puts the shown error text on
 * the clipboard.
 */
using System.Windows;
using System.Windows.Controls;
using FendeVio.Core.Infrastructure;
using FendeVio.Modules.Main.Services;

namespace FendeVio.App.Views.SignIn;

public partial class AuthenticateView : UserControl
{
    readonly IErrorLogger _errorLogger;
    readonly IAppService _appService;
    /// <summary>
    /// When set, later ProcessFailed events return without reporting.
    /// </summary>
    bool hasAlreadyReportedError;

    public AuthenticateView(IErrorLogger errorLogger, IAppService appService)
    {
        InitializeComponent();
        _errorLogger = errorLogger;
        _appService = appService;
        webView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;
    }

    void WebView_CoreWebView2InitializationCompleted(object? sender, Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs e)
    {
        if (e.IsSuccess)
        {
            // ProcessFailed can only be hooked once CoreWebView2 exists, which is why it is
            // attached here and not in the constructor.
            webView.CoreWebView2.ProcessFailed += CoreWebView2_ProcessFailed;
        }
        else
        {
            // The initialization exception's text is folded into the message, and the app start
            // time and failure time are attached as data for diagnosis.
            var ex = new Exception("WebView2 Core failed to initialize for authentication view. " +
                $"Initialization Exception: {e.InitializationException}\r\n");

            ex.Data.Add("App Startup Time", _appService.AppStartTime);
            ex.Data.Add("Error Occurance Time", DateTime.Now);

            _errorLogger.Catch2(ex, true);
        }
    }

    private void CoreWebView2_ProcessFailed(object? sender, Microsoft.Web.WebView2.Core.CoreWebView2ProcessFailedEventArgs e)
    {
        if (hasAlreadyReportedError)
        {
            // move on. only report once per login attempt...
            return;
        }

        string frameInfoDiagnostic = string.Empty;
        try
        {
            // The frame list may be null. Each frame adds its source and name lines to the
            // diagnostic text.
            if (e.FrameInfosForFailedProcess != null)
            {
                foreach (var fi in e.FrameInfosForFailedProcess)
                {
                    frameInfoDiagnostic += "Source: " + fi.Source + "\r\n";
                    frameInfoDiagnostic += "Name: " + fi.Name + "\r\n";
                }
            }
        }
        catch (Exception ex)
        {
            // A failure while reading frames replaces the text with the error message, so the
            // report still goes ahead.
            frameInfoDiagnostic = "(Unable to get frame info): " + ex.Message;
        }

        try
        {
            Dictionary<string, object> extraContextVals = new()
            {
                { "Kind", e.ProcessFailedKind.ToString() },
                { "Reason", e.Reason.ToString() },
                { "ExitCode", e.ExitCode }
            };

            // Optional fields are added only when non-empty, which keeps blank entries out of the
            // extra context.
            if (!string.IsNullOrEmpty(e.ProcessDescription))
                extraContextVals.Add("ProcessDescription", e.ProcessDescription);

            if (!string.IsNullOrEmpty(e.FailureSourceModulePath))
                extraContextVals.Add("FailureSourceModulePath", e.FailureSourceModulePath);

            if (!string.IsNullOrEmpty(frameInfoDiagnostic))
                extraContextVals.Add("FrameInfosForFailedProcess", frameInfoDiagnostic);

            // The WebView2 component is the embedded browser engine, 
            // when the embedded browser component for authentication fails, we can not log in...
            _errorLogger.Catch2(new Exception("An unexpected failure of the embedded browser component (WebView2) for authentication occurred."), 
                true, extraContextVals);
        }
        catch (Exception ex2)
        {
            // Last resort for when building or logging the report throws, so the user still learns
            // of the failure.
            MessageBox.Show("The WebView2 component process failed but an error occurred collecting information about the failure. " +
                "Please report this to CALVOBEX Estimating support. More info: " + ex2.Message);
        }
    }

    private void CopyErrorMessage_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(ErrorMessageBox.Text))
            return;

        try
        {
            // Clipboard.SetText throws ExternalException when another process holds the clipboard,
            // and that case is ignored.
            Clipboard.SetText(ErrorMessageBox.Text);
        }
        catch (System.Runtime.InteropServices.ExternalException)
        {
            // Clipboard could be in use by another app, ok to silently ignore...
        }
    }
}
