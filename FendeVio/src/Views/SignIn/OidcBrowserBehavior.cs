/*
 * Attaches to a WebView2 to run an OIDC sign-in. It loads StartUrl and inspects every navigation
 * start. When a navigation reaches RedirectUri, it cancels that navigation and passes the query
 * string to SignInCompletedCommand. Navigations to the registration and password-reset pages, or
 * to the public site, are cancelled and opened in the system browser instead. All three settings
 * are dependency properties so that XAML can bind them.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Xaml.Behaviors;
using System;
using System.Diagnostics;

namespace FendeVio.App.Views.SignIn;

public class OidcBrowserBehavior : Behavior<WebView2>
{
    public WebView2 WebBrowser => base.AssociatedObject;

    /// <summary>
    /// The handler is subscribed before Source is set, so the first navigation is also inspected.
    /// StartUrl values bound before attaching are applied here.
    /// </summary>
    protected override void OnAttached()
    {
        base.OnAttached();
        WebBrowser.NavigationStarting += NavigatingHandler;
        if (StartUrl is not null)
        {
            WebBrowser.Source = new System.Uri(StartUrl, System.UriKind.Absolute);
        }
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        WebBrowser.NavigationStarting -= NavigatingHandler;
    }

    private void NavigatingHandler(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs e)
    {
        // Until both values are bound, every navigation passes through unchanged.
        if (RedirectUri is null || SignInCompletedCommand is null)
        {
            return;
        }

        var currentUri = new System.Uri(e.Uri);

        if (BrowserIsNavigatingToRedirectUri(currentUri))
        {
            e.Cancel = true;

            // Uri.Query keeps its leading '?', so the command receives text such as
            // "?code=abc&state=xyz".
            string url = currentUri.Query;

            // If the command cannot execute, the redirect is still cancelled but nothing else
            // happens.
            if (SignInCompletedCommand.CanExecute(url))
            {
                SignInCompletedCommand.Execute(url);
            }

            return;
        }

        // Account pages and the public web site are opened in the system browser.
        if (ShouldOpenInSystemBrowser(e.Uri))
        {
            e.Cancel = true;
            // With UseShellExecute set, the operating system opens the address with its default
            // handler.
            var psInfo = new ProcessStartInfo
            {
                FileName = e.Uri,
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(psInfo);
        }
    }

    public static readonly DependencyProperty SignInCompletedCommandProperty =
    DependencyProperty.Register("SignInCompletedCommand", typeof(ICommand),
      typeof(OidcBrowserBehavior), new PropertyMetadata(null));

    public ICommand SignInCompletedCommand
    {
        get
        {
            return (ICommand)GetValue(SignInCompletedCommandProperty);
        }
        set
        {
            SetValue(SignInCompletedCommandProperty, value);
        }
    }

    public static readonly DependencyProperty RedirectUriProperty =
    DependencyProperty.Register("RedirectUri",
      typeof(string), typeof(OidcBrowserBehavior), new PropertyMetadata(null));

    public string RedirectUri
    {
        get
        {
            return (string)GetValue(RedirectUriProperty);
        }
        set
        {
            SetValue(RedirectUriProperty, value);
        }
    }

    // We can't assign Source through xaml, so we use a dependency property.
    public static readonly DependencyProperty StartUrlProperty =
    DependencyProperty.Register("StartUrl",
      typeof(string), typeof(OidcBrowserBehavior), new PropertyMetadata(null, StartUrlChangedHandler));

    public string StartUrl
    {
        get
        {
            return (string)GetValue(StartUrlProperty);
        }
        set
        {
            SetValue(StartUrlProperty, value);
        }
    }

    private static void StartUrlChangedHandler(
      DependencyObject d,
      DependencyPropertyChangedEventArgs e)
    {
        var newStartUrl = e.NewValue as string;

        var behavior = d as OidcBrowserBehavior;
        var webBrowser = behavior?.WebBrowser;

        if (webBrowser is null)
        {
            return;
        }

        // A null or relative StartUrl throws here. A value set before the behavior is attached is
        // applied in OnAttached, because this handler returns early when there is no browser.
        webBrowser.Source = new System.Uri(newStartUrl, System.UriKind.Absolute);
    }

    /// <summary>
    /// This is a prefix match on the whole absolute URI, so any path or query after RedirectUri
    /// still matches. No StringComparison is passed, so the comparison uses the current culture.
    /// </summary>
    private bool BrowserIsNavigatingToRedirectUri(System.Uri uri)
    {
        return uri.AbsoluteUri.StartsWith(RedirectUri);
    }

        private static bool ShouldOpenInSystemBrowser(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return false;
            }

            if (string.Equals(uri, "https://accounts.bidvendor.example/account/register", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(uri, "https://accounts.bidvendor.example/account/forgot-password", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return uri.StartsWith("https://www.bidvendor.example/", StringComparison.OrdinalIgnoreCase) ||
                   uri.StartsWith("https://bidvendor.example/", StringComparison.OrdinalIgnoreCase) ||
                   uri.StartsWith("http://www.bidvendor.example/", StringComparison.OrdinalIgnoreCase) ||
                   uri.StartsWith("http://bidvendor.example/", StringComparison.OrdinalIgnoreCase);
        }
}
