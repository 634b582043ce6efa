using System;
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;

namespace FendeVio.Models
{
    /// <summary>
    /// Embedded poll data stored on a post.
    /// A non-null poll on a post means that post contains a poll.
    /// </summary>
    public class Poll
    {
        /// <summary>
        /// When false, a vote is expected to carry one option.
        /// </summary>
        public bool AllowMultiple { get; set; }

        public Poll() { }

        public string Id { get; set; } = string.Empty;
        public string Question { get; set; } = string.Empty;
        public List<PollOption> Options { get; set; } = new List<PollOption>();

        /// <summary>
        /// Optional close date.
        /// Null means the poll never closes.
        /// </summary>
        public DateTime? ClosesOn { get; set; }

        /// <summary>
        /// Left unset, this takes the enum's zero value.
        /// </summary>
        public PollResultsVisibility ResultsVisibility { get; set; }
    }
    public class PollOption
    {
        public PollOption() { }

        public string Id { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
    }

    /// <summary>
    /// Aggregated result shape for a poll.
    /// </summary>
    public class PollResults
    {
        public PollResults() { }

        public string PollId { get; set; } = string.Empty;
        public List<PollOptionResult> Options { get; set; } = new List<PollOptionResult>();
        /// <summary>
        /// Counts votes. With multiple choice it need not equal the sum of option counts, so it is
        /// set separately.
        /// </summary>
        public int TotalVotes { get; set; }

        /// <summary>
        /// Populated only when the caller is authenticated and has voted.
        /// Used by the client to highlight the user's own prior choice(s).
        /// </summary>
        public List<string> MyOptionIds { get; set; } = new List<string>();
        public bool HasVoted { get; set; }
        public bool IsClosed { get; set; }

        /// <summary>
        /// Whether the requesting user is allowed to see counts given the
        /// poll's <see cref="Poll.ResultsVisibility"/> setting.
        /// </summary>
        public bool CanSeeResults { get; set; }
    }

    /// <summary>
    /// Vote count for one poll option.
    /// </summary>
    public class PollOptionResult
    {
        public PollOptionResult() { }

        public string OptionId { get; set; } = string.Empty;
        public int Count { get; set; }
    }

    /// <summary>
    /// One ballot cast by a user on a poll.
    /// </summary>
    public class PollVote : MongoModel
    {
        /// <summary>
        /// Only Id is stored as an ObjectId. PollId, PostId, UserId and DatasetId are plain
        /// strings.
        /// </summary>
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        public string PollId { get; set; } = string.Empty;

        public string PostId { get; set; } = string.Empty;

        public string UserId { get; set; } = string.Empty;
        public List<string> OptionIds { get; set; } = new List<string>();
        /// <summary>
        /// Not nullable, so an unset vote time reads as DateTime.MinValue.
        /// </summary>
        public DateTime VotedAt { get; set; }

        public string DatasetId { get; set; }
    }

    /// <summary>
    /// Request body for voting or re-voting.
    /// </summary>
    public class PollVoteRequest
    {
        public PollVoteRequest() { }

        public List<string> OptionIds { get; set; } = new List<string>();
    }
}
