using System;
using System.Collections.Generic;
using FendeVio.Core.Metadata;
using FendeVio.Models;
using Prism.Events;

namespace FendeVio.Core.Processing
{
    /// <summary>Which processing an elevation state belongs to: the first pass or fabrication.</summary>
    public enum ElevationProcessingKind
    {
        FirstPass,
        Fabrication,
    }

    /// <summary>
    /// The states an elevation goes through while processed. The first pass reports Loading, then
    /// Complete or Error; a scheduled kind reports Queued, Loading, then Complete, Error or Cancelled.
    /// </summary>
    public enum ElevationProcessingState
    {
        Loading,
        Complete,
        Error,
        Queued,
        Cancelled,
    }

    public class ElevationProcessingStateChangedEventArgs
    {
        public ElevationProcessingStateChangedEventArgs(string elevationId, ElevationProcessingKind kind,
            ElevationProcessingState state, string? errorMessage = null)
        {
            ElevationId = elevationId;
            Kind = kind;
            State = state;
            ErrorMessage = errorMessage;
        }

        public string ElevationId { get; }
        public ElevationProcessingKind Kind { get; }
        public ElevationProcessingState State { get; }
        public string? ErrorMessage { get; }
    }

    public class ElevationProcessingStateChangedEvent : PubSubEvent<ElevationProcessingStateChangedEventArgs> { }

    /// <summary>An elevation became the active one (payload: its Id).</summary>
    public class ElevationActivatedEvent : PubSubEvent<string> { }

    /// <summary>No elevation is active any more.</summary>
    public class ElevationDeactivatedEvent : PubSubEvent { }

    /// <summary>The active elevation's content changed (payload: its Id).</summary>
    public class ElevationContentChangedEvent : PubSubEvent<string> { }

    public class ActiveElevationMetadataChangedEventArgs
    {
        public ActiveElevationMetadataChangedEventArgs(ElevationMetadata? elevationMetadata)
        {
            ElevationMetadata = elevationMetadata;
        }

        public ElevationMetadata? ElevationMetadata { get; }
    }

    public class ActiveElevationMetadataChangedEvent : PubSubEvent<ActiveElevationMetadataChangedEventArgs> { }

    /// <summary>An elevation's cut list is ready for fabrication (its framing system has engineering details).</summary>
    public class ElevationCutListsGeneratedEventArgs
    {
        public ElevationCutListsGeneratedEventArgs(string elevationId, string framingSystemId,
            FendeVioResourceName engineeringDetails, IReadOnlyList<CutListItem> cutListItems, double lengthAddForRakedCuts)
        {
            ElevationId = elevationId;
            FramingSystemId = framingSystemId;
            EngineeringDetails = engineeringDetails;
            CutListItems = cutListItems;
            LengthAddForRakedCuts = lengthAddForRakedCuts;
        }

        public string ElevationId { get; }
        public string FramingSystemId { get; }
        public FendeVioResourceName EngineeringDetails { get; }
        public IReadOnlyList<CutListItem> CutListItems { get; }
        public double LengthAddForRakedCuts { get; }
    }

    public class ElevationCutListsGeneratedEvent : PubSubEvent<ElevationCutListsGeneratedEventArgs> { }

    /// <summary>The editor asks for fabrication processing of an elevation's cut list.</summary>
    public class ElevationFabricationProcessingRequestedEvent : PubSubEvent<ElevationCutListsGeneratedEventArgs> { }
}
