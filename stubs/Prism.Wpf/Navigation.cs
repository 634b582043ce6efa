// Stand-in for Prism.Wpf (Prism.Regions): navigation contracts and data, only the members this tree calls.
using System;
using System.Collections.Generic;
using Prism.Common;

namespace Prism.Regions
{
    public class NavigationParameters : ParametersBase
    {
        public NavigationParameters() { }

        public NavigationParameters(string query) : base(query) { }
    }

    public interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedTo(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IConfirmNavigationRequest : INavigationAware
    {
        void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback);
    }

    public interface IRegionMemberLifetime
    {
        bool KeepAlive { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class RegionMemberLifetimeAttribute : Attribute
    {
        public bool KeepAlive { get; set; } = true;
    }

    public class NavigationContext
    {
        public NavigationContext(IRegionNavigationService navigationService, Uri uri) : this(navigationService, uri, null) { }

        public NavigationContext(IRegionNavigationService navigationService, Uri uri, NavigationParameters navigationParameters)
        {
            NavigationService = navigationService;
            Uri = uri;
            // Prism parses the uri query into a new NavigationParameters and copies the given
            // pairs into it, so the caller's object is left unchanged. This stub instead keeps the
            // caller's object as Parameters and appends the query pairs to it, so the given pairs
            // come first.
            Parameters = navigationParameters ?? new NavigationParameters();
            if (uri != null)
            {
                // Parameters written in the uri ("View?a=1") are added to the given ones.
                var text = uri.IsAbsoluteUri ? uri.Query : uri.OriginalString;
                var at = text.IndexOf('?');
                if (at >= 0)
                {
                    foreach (var pair in new NavigationParameters(text.Substring(at)))
                    {
                        Parameters.Add(pair.Key, pair.Value);
                    }
                }
            }
        }

        public IRegionNavigationService NavigationService { get; }

        public Uri Uri { get; }

        public NavigationParameters Parameters { get; }
    }

    public class NavigationResult
    {
        public NavigationResult(NavigationContext context, bool? result)
        {
            Context = context;
            Result = result;
        }

        public NavigationResult(NavigationContext context, Exception error)
        {
            Context = context;
            Error = error;
            Result = false;
        }

        public bool? Result { get; }

        public Exception Error { get; }

        public NavigationContext Context { get; }
    }

    public interface INavigateAsync
    {
        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback);
        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    public interface IRegionNavigationJournalEntry
    {
        Uri Uri { get; set; }
        NavigationParameters Parameters { get; set; }
    }

    public class RegionNavigationJournalEntry : IRegionNavigationJournalEntry
    {
        public Uri Uri { get; set; }
        public NavigationParameters Parameters { get; set; }
    }

    public interface IRegionNavigationJournal
    {
        bool CanGoBack { get; }
        bool CanGoForward { get; }
        IRegionNavigationJournalEntry CurrentEntry { get; }
        INavigateAsync NavigationTarget { get; set; }
        void GoBack();
        void GoForward();
        void RecordNavigation(IRegionNavigationJournalEntry entry, bool persistInHistory);
        void Clear();
    }

    public class RegionNavigationJournal : IRegionNavigationJournal
    {
        private readonly Stack<IRegionNavigationJournalEntry> _back = new Stack<IRegionNavigationJournalEntry>();
        private readonly Stack<IRegionNavigationJournalEntry> _forward = new Stack<IRegionNavigationJournalEntry>();
        private bool _isNavigatingInternal;

        public INavigateAsync NavigationTarget { get; set; }

        public IRegionNavigationJournalEntry CurrentEntry { get; private set; }

        public bool CanGoBack => _back.Count > 0;

        public bool CanGoForward => _forward.Count > 0;

        public void GoBack()
        {
            if (!CanGoBack) return;
            var entry = _back.Peek();
            Navigate(entry, ok =>
            {
                if (!ok) return;
                if (CurrentEntry != null) _forward.Push(CurrentEntry);
                _back.Pop();
                CurrentEntry = entry;
            });
        }

        public void GoForward()
        {
            if (!CanGoForward) return;
            var entry = _forward.Peek();
            Navigate(entry, ok =>
            {
                if (!ok) return;
                if (CurrentEntry != null) _back.Push(CurrentEntry);
                _forward.Pop();
                CurrentEntry = entry;
            });
        }

        public void RecordNavigation(IRegionNavigationJournalEntry entry, bool persistInHistory)
        {
            if (_isNavigatingInternal) return;
            if (CurrentEntry != null) _back.Push(CurrentEntry);
            _forward.Clear();
            CurrentEntry = persistInHistory ? entry : null;
        }

        public void Clear()
        {
            CurrentEntry = null;
            _back.Clear();
            _forward.Clear();
        }

        private void Navigate(IRegionNavigationJournalEntry entry, Action<bool> done)
        {
            _isNavigatingInternal = true;
            NavigationTarget?.RequestNavigate(entry.Uri, result =>
            {
                _isNavigatingInternal = false;
                done(result.Result == true);
            }, entry.Parameters);
        }
    }

    public class RegionNavigationEventArgs : EventArgs
    {
        /// <summary>
        /// Prism throws ArgumentNullException here for a null context. This stub accepts null, and
        /// Uri then gives null.
        /// </summary>
        public RegionNavigationEventArgs(NavigationContext navigationContext) => NavigationContext = navigationContext;
        public NavigationContext NavigationContext { get; }
        public Uri Uri => NavigationContext?.Uri;
    }

    public class RegionNavigationFailedEventArgs : EventArgs
    {
        public RegionNavigationFailedEventArgs(NavigationContext navigationContext, Exception error)
        {
            NavigationContext = navigationContext;
            Error = error;
        }
        public NavigationContext NavigationContext { get; }
        public Exception Error { get; }
    }

    public interface IRegionNavigationService : INavigateAsync
    {
        IRegion Region { get; set; }
        IRegionNavigationJournal Journal { get; }
        event EventHandler<RegionNavigationEventArgs> Navigating;
        event EventHandler<RegionNavigationEventArgs> Navigated;
        event EventHandler<RegionNavigationFailedEventArgs> NavigationFailed;
    }

    public static class NavigationAsyncExtensions
    {
        public static void RequestNavigate(this INavigateAsync navigation, string target)
            => navigation.RequestNavigate(new Uri(target, UriKind.RelativeOrAbsolute), _ => { });

        public static void RequestNavigate(this INavigateAsync navigation, string target, Action<NavigationResult> navigationCallback)
            => navigation.RequestNavigate(new Uri(target, UriKind.RelativeOrAbsolute), navigationCallback);

        public static void RequestNavigate(this INavigateAsync navigation, string target, NavigationParameters navigationParameters)
            => navigation.RequestNavigate(new Uri(target, UriKind.RelativeOrAbsolute), _ => { }, navigationParameters);

        public static void RequestNavigate(this INavigateAsync navigation, string target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
            => navigation.RequestNavigate(new Uri(target, UriKind.RelativeOrAbsolute), navigationCallback, navigationParameters);

        public static void RequestNavigate(this INavigateAsync navigation, Uri target)
            => navigation.RequestNavigate(target, _ => { });

        public static void RequestNavigate(this INavigateAsync navigation, Uri target, NavigationParameters navigationParameters)
            => navigation.RequestNavigate(target, _ => { }, navigationParameters);
    }
}
