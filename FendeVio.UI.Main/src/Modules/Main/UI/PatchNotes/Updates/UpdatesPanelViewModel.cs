/*
 * Drives a panel that shows update posts one at a time. LoadAsync fetches the post summaries and
 * shows the latest post. Changing SelectedSummary, directly or through the Older and Newer
 * commands, fetches that post in the background, and ApplyView fans its fields out into the bound
 * properties. A poll, when present, gets a view model whose vote callback posts to the API for the
 * post it came from, while IsBusy and IsEmpty track loading and whether any post is shown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Mvvm;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.UI.Common.Markdown;

namespace FendeVio.Modules.Main.UI.PatchNotes.Updates;

public class UpdatesPanelViewModel : BindableBase
{
    private readonly IApiClient _apiClient;
    private readonly IErrorLogger _errorLogger;
    private readonly UpdatePostMediaResolver _mediaResolver;

    public UpdatesPanelViewModel(IApiClient apiClient, IErrorLogger errorLogger)
    {
        _apiClient = apiClient;
        _errorLogger = errorLogger;
        _mediaResolver = new UpdatePostMediaResolver(apiClient);
    }

    public IMarkdownMediaResolver MediaResolver => _mediaResolver;

    private List<UpdatePostSummary> _postSummaries = new();
    public List<UpdatePostSummary> PostSummaries
    {
        get => _postSummaries;
        private set
        {
            SetProperty(ref _postSummaries, value);
            RaisePropertyChanged(nameof(HasMultiplePosts));
        }
    }

    public bool HasMultiplePosts => PostSummaries.Count > 1;

    private UpdatePostSummary _selectedSummary;
    public UpdatePostSummary SelectedSummary
    {
        get => _selectedSummary;
        set
        {
            // The same Id, including both being null, only swaps the instance without reloading; a
            // different Id refreshes the commands and starts a fire-and-forget load whose errors
            // LoadPostAsync logs itself.
            if (_selectedSummary?.Id == value?.Id)
            {
                SetProperty(ref _selectedSummary, value);
                return;
            }
            SetProperty(ref _selectedSummary, value);
            RefreshNavigationCommands();
            if (value?.Id != null)
            {
                _ = LoadPostAsync(value.Id);
            }
        }
    }

    private UpdatePost _currentPost;
    public UpdatePost CurrentPost
    {
        get => _currentPost;
        private set
        {
            SetProperty(ref _currentPost, value);
            RaisePropertyChanged(nameof(HasPost));
            RaisePropertyChanged(nameof(PostDateText));
            RaisePropertyChanged(nameof(VersionLabel));
            RaisePropertyChanged(nameof(HasVersionLabel));
            RaisePropertyChanged(nameof(HasSubtitle));
        }
    }

    public bool HasPost => CurrentPost != null;
    public string PostDateText => CurrentPost?.PostDate.ToString("MMMM d, yyyy") ?? string.Empty;

    /// <summary>
    /// VersionRange wins when it has text; otherwise AppVersion is used, and with no post the label
    /// is empty, which makes HasVersionLabel false.
    /// </summary>
    public string VersionLabel =>
        !string.IsNullOrWhiteSpace(CurrentPost?.VersionRange)
            ? CurrentPost.VersionRange
            : CurrentPost?.AppVersion ?? string.Empty;

    public bool HasVersionLabel => !string.IsNullOrWhiteSpace(VersionLabel);
    public bool HasSubtitle => !string.IsNullOrWhiteSpace(CurrentPost?.Subtitle);

    private string _markdownBody = string.Empty;
    public string MarkdownBody
    {
        get => _markdownBody;
        private set => SetProperty(ref _markdownBody, value);
    }

    private PollViewModel _poll;
    public PollViewModel Poll
    {
        get => _poll;
        private set
        {
            SetProperty(ref _poll, value);
            RaisePropertyChanged(nameof(HasPoll));
        }
    }

    public bool HasPoll => Poll != null;

    private bool _isPollExpanded = true;
    public bool IsPollExpanded
    {
        get => _isPollExpanded;
        set
        {
            // SetProperty returns false when the value is unchanged, so the tooltip is re-raised
            // only on an actual toggle.
            if (!SetProperty(ref _isPollExpanded, value)) return;
            RaisePropertyChanged(nameof(PollToggleToolTip));
        }
    }

    public string PollToggleToolTip => IsPollExpanded ? "Hide poll" : "Show poll";

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    private bool _isEmpty;
    public bool IsEmpty
    {
        get => _isEmpty;
        private set => SetProperty(ref _isEmpty, value);
    }

    public async Task LoadAsync()
    {
        try
        {
            IsBusy = true;
            var summaries = await _apiClient.UpdatePosts.GetSummariesAsync(0, 50);
            // A null result becomes an empty list, which then marks the panel empty.
            PostSummaries = summaries ?? new List<UpdatePostSummary>();

            if (PostSummaries.Count == 0)
            {
                IsEmpty = true;
                return;
            }

            // Sets the backing field and raises the change by hand so the setter's LoadPostAsync
            // does not run; the first post's content comes from GetLatestAsync instead.
            _selectedSummary = PostSummaries[0];
            RaisePropertyChanged(nameof(SelectedSummary));
            UpdatePostView latest = await _apiClient.UpdatePosts.GetLatestAsync();
            ApplyView(latest);
        }
        catch (Exception ex)
        {
            // A failure in either request leaves the panel in the empty state.
            IsEmpty = true;
            _errorLogger.Catch(ex, false);
        }
        finally
        {
            IsBusy = false;
            // Runs in finally so Older and Newer reflect the summaries even after a failure.
            RefreshNavigationCommands();
        }
    }

    private async Task LoadPostAsync(string id)
    {
        try
        {
            IsBusy = true;
            var view = await _apiClient.UpdatePosts.GetAsync(id);
            // Drops stale responses: if A is selected and then B before A's request returns, A's
            // response sees B's Id and is ignored.
            if (_selectedSummary?.Id != id) return;
            ApplyView(view);
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex, false);
        }
        finally
        {
            IsBusy = false;
            RefreshNavigationCommands();
        }
    }

    /// <summary>
    /// A missing view or post resets every displayed property to its empty value and sets IsEmpty.
    /// </summary>
    private void ApplyView(UpdatePostView view)
    {
        UpdatePost post = view?.Post;
        if (post == null)
        {
            IsEmpty = true;
            CurrentPost = null;
            MarkdownBody = string.Empty;
            Poll = null;
            return;
        }

        IsEmpty = false;
        CurrentPost = post;
        // The resolver's PostId is set before MarkdownBody changes, so it already points at this
        // post when the new body is raised.
        _mediaResolver.PostId = post.Id;
        MarkdownBody = post.MarkdownBody ?? string.Empty;
        // The vote callback captures this post's Id, so votes from this poll always go to the post
        // it was built from.
        Poll = post.Poll is null
            ? null
            : new PollViewModel(
                post.Poll,
                view.PollResults,
                optionIds => SubmitVoteAsync(post.Id, optionIds));
    }

    /// <summary>
    /// On failure this logs and returns null, so the poll view model receives null results rather
    /// than an exception.
    /// </summary>
    private async Task<PollResults> SubmitVoteAsync(string postId, List<string> optionIds)
    {
        try
        {
            return await _apiClient.UpdatePosts.VoteAsync(postId, new PollVoteRequest { OptionIds = optionIds });
        }
        catch (Exception ex)
        {
            _errorLogger.Catch(ex, false);
            return null;
        }
    }

    /// <summary>
    /// Looks the selection up by Id, not by reference, and gives -1 when nothing is selected or the
    /// Id is not in PostSummaries.
    /// </summary>
    private int SelectedIndex =>
        _selectedSummary == null ? -1 : PostSummaries.FindIndex(s => s.Id == _selectedSummary.Id);

    private DelegateCommand _olderPostCommand;
    /// <summary>
    /// Index 0 is the post LoadAsync shows first, and Older moves toward higher indexes; with three
    /// summaries and index 2 selected, Older is disabled and Newer is enabled.
    /// </summary>
    public DelegateCommand OlderPostCommand => _olderPostCommand ??= new DelegateCommand(GoOlder, () =>
        SelectedIndex >= 0 && SelectedIndex < PostSummaries.Count - 1);

    private DelegateCommand _newerPostCommand;
    public DelegateCommand NewerPostCommand => _newerPostCommand ??= new DelegateCommand(GoNewer, () =>
        SelectedIndex > 0);

    private void GoOlder()
    {
        var i = SelectedIndex;
        if (i >= 0 && i < PostSummaries.Count - 1)
        {
            SelectedSummary = PostSummaries[i + 1];
        }
    }

    private void GoNewer()
    {
        var i = SelectedIndex;
        if (i > 0)
        {
            SelectedSummary = PostSummaries[i - 1];
        }
    }

    private void RefreshNavigationCommands()
    {
        OlderPostCommand.RaiseCanExecuteChanged();
        NewerPostCommand.RaiseCanExecuteChanged();
    }

    private DelegateCommand _togglePollExpandedCommand;
    public DelegateCommand TogglePollExpandedCommand =>
        _togglePollExpandedCommand ??= new DelegateCommand(TogglePollExpanded);

    private void TogglePollExpanded() => IsPollExpanded = !IsPollExpanded;
}
