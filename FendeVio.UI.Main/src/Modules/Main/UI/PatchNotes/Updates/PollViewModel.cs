/*
 * Models an inline poll and its options for binding. PollViewModel turns each poll option into a
 * PollOptionViewModel that calls back whenever its selection changes, which refreshes whether the
 * vote command can run. Server results are applied once at construction and again after each
 * successful vote, setting the closed, voted and results flags, the per-option counts and shares,
 * and re-selecting the options listed as the respondent's own. Voting sends the selected option
 * ids through the injected delegate; a null reply or an exception leaves the last results in place
 * and shows an error message.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.PatchNotes.Updates
{
    /// <summary>
    /// One selectable option within an inline poll, including its (optional) live results.
    /// </summary>
    public class PollOptionViewModel : BindableBase
    {
        /// <summary>
        /// Supplied by the owning poll and invoked after each real change of IsSelected.
        /// </summary>
        private readonly Action _selectionChanged;
        private bool _isSelected;
        private int _count;
        private double _share;
        private bool _isMyVote;

        public PollOptionViewModel(string id, string text, Action selectionChanged)
        {
            Id = id;
            Text = text;
            _selectionChanged = selectionChanged;
        }

        public string Id { get; }
        public string Text { get; }

        /// <summary>Mirrors the server-provided selection (what the respondent chose).</summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (SetProperty(ref _isSelected, value))
                    _selectionChanged();
            }
        }

        public int Count
        {
            get => _count;
            set => SetProperty(ref _count, value);
        }

        /// <summary>0..1 proportion of total votes for this option.</summary>
        public double Share
        {
            get => _share;
            set => SetProperty(ref _share, value);
        }

        /// <summary>
        /// Not raised automatically when Share changes; ApplyResult raises it. Math.Round uses
        /// round-half-to-even, so a share of 0.125 shows "12%".
        /// </summary>
        public string SharePercentText => $"{Math.Round(Share * 100)}%";

        /// <summary>True when this option was the respondent's own vote.</summary>
        public bool IsMyVote
        {
            get => _isMyVote;
            set => SetProperty(ref _isMyVote, value);
        }

        public void ApplyResult(int count, int totalVotes, bool isMyVote)
        {
            Count = count;
            // A zero total yields 0 instead of dividing by zero; e.g. 3 of 8 votes gives 0.375,
            // shown as "38%".
            Share = totalVotes > 0 ? (double)count / totalVotes : 0;
            IsMyVote = isMyVote;
            RaisePropertyChanged(nameof(SharePercentText));
        }
    }

    /// <summary>
    /// Drives an inline authenticated poll hosted by a markdown post. State (closed / results visible /
    /// already voted) is server-authoritative; the view just renders it. The user can re-vote until the
    /// poll closes.
    /// </summary>
    public class PollViewModel : BindableBase
    {
        /// <summary>
        /// Takes the selected option ids and returns fresh results; Vote treats a null return as a
        /// failure.
        /// </summary>
        private readonly Func<List<string>, Task<PollResults>> _submitVote;
        private bool _hasVoted;
        private bool _isClosed;
        private bool _showResults;
        private int _totalVotes;
        private bool _isBusy;
        private string _errorMessage;
        private DelegateCommand _voteCommand;

        public PollViewModel(Poll poll, PollResults results, Func<List<string>, Task<PollResults>> submitVote)
        {
            _submitVote = submitVote;
            Question = poll.Question;
            AllowMultiple = poll.AllowMultiple;
            ClosesOn = poll.ClosesOn;
            Options = new ObservableCollection<PollOptionViewModel>(
                poll.Options.Select(o => new PollOptionViewModel(o.Id, o.Text, OnOptionSelectionChanged)));
            // A null results object is ignored, leaving the poll open, unvoted, with results
            // hidden and zero votes.
            ApplyResults(results);
        }

        public string Question { get; }
        public bool AllowMultiple { get; }
        public DateTime? ClosesOn { get; }
        public ObservableCollection<PollOptionViewModel> Options { get; }

        public bool HasVoted
        {
            get => _hasVoted;
            private set => SetProperty(ref _hasVoted, value);
        }

        public bool IsClosed
        {
            get => _isClosed;
            private set => SetProperty(ref _isClosed, value);
        }

        public bool ShowResults
        {
            get => _showResults;
            private set => SetProperty(ref _showResults, value);
        }

        /// <summary>Closed polls can't be changed; open polls can be voted on while unvoted and also re-voted.</summary>
        public bool CanChooseOptions => !IsClosed;

        public int TotalVotes
        {
            get => _totalVotes;
            private set => SetProperty(ref _totalVotes, value);
        }

        public string TotalVotesText => TotalVotes == 1 ? "1 response" : $"{TotalVotes} responses";

        /// <summary>
        /// Checks run in this order, so a closed poll reports closed even when the respondent has
        /// voted.
        /// </summary>
        public string StatusText
        {
            get
            {
                if (IsClosed)
                    return "This poll is closed.";

                if (HasVoted)
                    return "Thanks for responding. You can change your answer any time.";

                return AllowMultiple ? "Select all that apply." : "Select one.";
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                SetProperty(ref _isBusy, value);
                // Raised on every set, not only on change, so the vote button disables while a
                // submission is in flight and re-enables afterwards.
                VoteCommand.RaiseCanExecuteChanged();
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            private set => SetProperty(ref _errorMessage, value);
        }

        public string VoteButtonText => HasVoted ? "Update my answer" : "Submit";

        public DelegateCommand VoteCommand =>
            _voteCommand ?? (_voteCommand = new DelegateCommand(Vote, CanVote));

        /// <summary>
        /// Needs an idle, open poll with at least one option selected.
        /// </summary>
        private bool CanVote() =>
            !IsBusy && !IsClosed && Options.Any(o => o.IsSelected);

        /// <summary>
        /// Async void command handler: every exception is caught so none escapes, and the finally
        /// block clears IsBusy even on the early return.
        /// </summary>
        private async void Vote()
        {
            try
            {
                IsBusy = true;
                ErrorMessage = null;

                var selected = Options.Where(o => o.IsSelected).Select(o => o.Id).ToList();
                var results = await _submitVote(selected);

                // A null reply counts as a failure; the previous results and selections stay as
                // they were.
                if (results == null)
                {
                    ErrorMessage = "Your response could not be saved. Please try again.";
                    return;
                }

                ApplyResults(results);
            }
            catch (Exception)
            {
                ErrorMessage = "Your response could not be saved. Please try again.";
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OnOptionSelectionChanged()
        {
            VoteCommand.RaiseCanExecuteChanged();
        }

        private void ApplyResults(PollResults results)
        {
            if (results == null)
                return;

            HasVoted = results.HasVoted;
            IsClosed = results.IsClosed;
            ShowResults = results.CanSeeResults;
            TotalVotes = results.TotalVotes;

            // ToDictionary throws on a duplicate option id; during Vote that is caught and shown
            // as the error message.
            var countsById = results.Options?.ToDictionary(o => o.OptionId, o => o.Count)
                             ?? new Dictionary<string, int>();
            var myOptionIds = results.MyOptionIds ?? new List<string>();

            foreach (var option in Options)
            {
                // Options absent from the results get a count of zero, and result entries for ids
                // not among Options are ignored.
                option.ApplyResult(countsById.TryGetValue(option.Id, out var count) ? count : 0,
                    results.TotalVotes, myOptionIds.Contains(option.Id));
                // Selection is reset from the server's record of the respondent's own choices;
                // each change fires the option callback and refreshes VoteCommand.
                option.IsSelected = myOptionIds.Contains(option.Id);
            }

            // These are computed properties, so their change has to be raised by hand once the
            // backing values move.
            RaisePropertyChanged(nameof(TotalVotesText));
            RaisePropertyChanged(nameof(StatusText));
            RaisePropertyChanged(nameof(VoteButtonText));
            RaisePropertyChanged(nameof(CanChooseOptions));
            VoteCommand.RaiseCanExecuteChanged();
        }
    }
}
