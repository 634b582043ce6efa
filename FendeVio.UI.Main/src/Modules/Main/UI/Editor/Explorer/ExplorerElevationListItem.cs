/*
 * Wraps an Elevation for the explorer list. Its display fields read straight through from the
 * model, and its processing status is built from processing state events. ApplyProcessingState
 * keeps per-kind counts of queued and active runs plus the last error per kind. The status
 * properties derive from these with a set precedence: processing first, then queued, then error.
 * Every event raises notifications for all four status properties.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Processing;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    public class ExplorerElevationListItem : BindableBase
    {
        private Elevation _model;
        private bool _showIdPrefix;
        /// <summary>
        /// An entry exists only while its count is above zero, because Decrement removes it at
        /// zero; the Any checks below rely on that.
        /// </summary>
        private readonly Dictionary<ElevationProcessingKind, int> _activeCounts = new();
        private readonly Dictionary<ElevationProcessingKind, int> _queuedCounts = new();
        /// <summary>
        /// Holds the last error message per kind; it is cleared when that kind starts loading again
        /// or when its last active run completes.
        /// </summary>
        private readonly Dictionary<ElevationProcessingKind, string> _errors = new();

        public ExplorerElevationListItem(Elevation elevation)
        {
            Model = elevation;
        }

        public Elevation Model
        {
            get => _model;
            set
            {
                // The dependent names are raised even when the same model is set again, so the
                // read-through properties refresh after the elevation changed in place.
                SetProperty(ref _model, value);
                RaisePropertyChanged(nameof(Mark));
                RaisePropertyChanged(nameof(Description));
                RaisePropertyChanged(nameof(HasDescription));
                RaisePropertyChanged(nameof(Type));
            }
        }

        public bool ShowIdPrefix
        {
            get => _showIdPrefix;
            set
            {
                if (SetProperty(ref _showIdPrefix, value))
                    RaisePropertyChanged(nameof(IdDisplay));
            }
        }

        public string Mark => Model.Code;
        public string IdDisplay => ShowIdPrefix ? "[" + Model.Id + "] " : string.Empty;
        public string Description => Model.Name;
        /// <summary>
        /// A description equal to the mark is hidden; for example, Code "A1" and Name "A1" gives
        /// false.
        /// </summary>
        public bool HasDescription => !string.IsNullOrWhiteSpace(Description) && Description != Mark;
        public ElevationTypesEnum Type => Model.ElevationType;

        public bool IsProcessing => _activeCounts.Values.Any(c => c > 0);
        /// <summary>
        /// Processing hides queued, and either one hides errors, so only one state shows at a time.
        /// </summary>
        public bool IsQueued => !IsProcessing && _queuedCounts.Values.Any(c => c > 0);
        public bool HasProcessingError => !IsProcessing && !IsQueued && _errors.Count > 0;

        public string ProcessingStatusText
        {
            get
            {
                if (IsProcessing)
                {
                    // Any kind other than Fabrication is labelled Processing; Fabrication and
                    // another kind both active give text such as "Fabrication, Processing...".
                    var active = _activeCounts
                        .Where(kv => kv.Value > 0)
                        .Select(kv => kv.Key == ElevationProcessingKind.Fabrication ? "Fabrication" : "Processing");
                    return string.Join(", ", active) + "...";
                }

                if (HasProcessingError)
                {
                    return string.Join(Environment.NewLine,
                        _errors.Select(kv => $"{kv.Key} failed: {kv.Value}"));
                }

                return IsQueued ? "Waiting to process..." : string.Empty;
            }
        }

        public void ApplyProcessingState(ElevationProcessingStateChangedEventArgs args)
        {
            switch (args.State)
            {
                case ElevationProcessingState.Queued:
                    // Each queued event adds one; Loading or Cancelled later removes one.
                    _queuedCounts[args.Kind] = _queuedCounts.GetValueOrDefault(args.Kind) + 1;
                    break;

                case ElevationProcessingState.Cancelled:
                    Decrement(_queuedCounts, args.Kind);
                    break;

                case ElevationProcessingState.Loading:
                    Decrement(_queuedCounts, args.Kind);
                    _activeCounts[args.Kind] = _activeCounts.GetValueOrDefault(args.Kind) + 1;
                    _errors.Remove(args.Kind);
                    break;

                case ElevationProcessingState.Complete:
                    Decrement(_activeCounts, args.Kind);
                    // An error survives Complete while other runs of the same kind are still
                    // active.
                    if (_activeCounts.GetValueOrDefault(args.Kind) == 0)
                        _errors.Remove(args.Kind);
                    break;

                case ElevationProcessingState.Error:
                    Decrement(_activeCounts, args.Kind);
                    // A blank message is stored as Unknown error, so the status text never shows
                    // an empty reason.
                    _errors[args.Kind] = string.IsNullOrWhiteSpace(args.ErrorMessage) ? "Unknown error" : args.ErrorMessage;
                    break;
            }

            RaisePropertyChanged(nameof(IsProcessing));
            RaisePropertyChanged(nameof(IsQueued));
            RaisePropertyChanged(nameof(HasProcessingError));
            RaisePropertyChanged(nameof(ProcessingStatusText));
        }

        /// <summary>
        /// Counts never go below zero: a Cancelled or Complete with no matching earlier event
        /// removes the entry instead of storing -1.
        /// </summary>
        private static void Decrement(Dictionary<ElevationProcessingKind, int> counts, ElevationProcessingKind kind)
        {
            var next = counts.GetValueOrDefault(kind) - 1;
            if (next > 0) counts[kind] = next;
            else counts.Remove(kind);
        }
    }
}
