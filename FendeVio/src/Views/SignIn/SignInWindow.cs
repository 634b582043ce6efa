/*
 * Implements OidcClient's IBrowser by showing a themed window that hosts a WPF WebBrowser.
 * InvokeAsync navigates to the start URL, then waits until a navigation reaches EndUrl or the
 * window unloads. It then closes the window and returns the result.
 */
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using CalvaVex.MVVM.Controls;
using CalvaVex.MVVM.Dialogs;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace FendeVio.App.Views.SignIn;

public class SignInWindow : IBrowser
{
    private readonly Func<Window> _viewFactory;

    public SignInWindow(Func<Window> formFactory) => _viewFactory = formFactory;

    public SignInWindow(string title = "Authenticating ...", int width = 800, int height = 600) :
        this(() => ThemedDialogWindow.Create(title, width, height))
    { }

    public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken token)
    {
        var view = _viewFactory.Invoke();
        var browser = new WebBrowser();
        // The count starts at 0, so WaitAsync waits until one of the two handlers releases it.
        var signal = new SemaphoreSlim(0, 1);

        // The result starts as UserCancel, so unloading the window without reaching EndUrl reports
        // a cancellation.
        var result = new BrowserResult
        {
            ResultType = BrowserResultType.UserCancel
        };

        view.Unloaded += (o, e) =>
        {
            signal.Release();
        };

        // A navigation to EndUrl is cancelled, and its full URI, query included, becomes the
        // Response.
        browser.Navigating += (object o, NavigatingCancelEventArgs e) =>
        {
            if (e.Uri.AbsoluteUri.StartsWith(options.EndUrl))
            {
                e.Cancel = true;
                result.ResultType = BrowserResultType.Success;
                result.Response = e.Uri.AbsoluteUri;
                signal.Release();
            }
        };


        ThemedDialogWindow.SetDialogContent(view, browser);

        // Show is non-modal, so execution continues to Navigate and then waits on the semaphore.
        view.Show();
        browser.Navigate(options.StartUrl);

        await signal.WaitAsync();

        view.Close();

        return result;
    }
}
