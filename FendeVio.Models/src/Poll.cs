using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models;

/// <summary>
/// A poll attached to a discussion's first post.
/// Each option carries a stable Id that votes refer to.
/// </summary>
public class Poll
{
	/// <summary>
	/// PollVote.PollId refers to this value, so it must stay the same once votes exist.
	/// </summary>
	public string Id { get; set; } = string.Empty;
	public string Question { get; set; } = string.Empty;
	public List<PollOption> Options { get; set; } = new();

	/// <summary>False = single choice (pick exactly one option); true = multiple choice.</summary>
	public bool AllowMultiple { get; set; }

	/// <summary>Optional time at which the poll closes.</summary>
	public DateTime? ClosesOn { get; set; }

	public PollResultsVisibility ResultsVisibility { get; set; }
}

public class PollOption
{
	/// <summary>Stable id of the option; votes reference this rather than the option's position.</summary>
	public string Id { get; set; } = string.Empty;
	public string Text { get; set; } = string.Empty;
}

/// <summary>
/// Poll results for one post. <see cref="MyOptionIds"/> holds the requesting user's own chosen ids;
/// <see cref="Options"/> holds the count per option.
/// </summary>
public class PollResults
{
	public string PollId { get; set; } = string.Empty;
	public List<PollOptionResult> Options { get; set; } = new();
	/// <summary>
	/// This is empty when the requesting user has not voted.
	/// </summary>
	public List<string> MyOptionIds { get; set; } = new();
	public int TotalVotes { get; set; }
	public bool HasVoted { get; set; }
	public bool IsClosed { get; set; }
	public bool CanSeeResults { get; set; }
}

public class PollOptionResult
{
	public string OptionId { get; set; } = string.Empty;
	public int Count { get; set; }
}

/// <summary>
/// A user's vote on a poll; <see cref="OptionIds"/> holds the chosen options.
/// </summary>
public class PollVote : MongoModel
{
	[BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)] public string Id { get; set; }

	public string DatasetId { get; set; }
	public string PollId { get; set; } = string.Empty;
	public string PostId { get; set; } = string.Empty;
	public string UserId { get; set; } = string.Empty;
	/// <summary>
	/// These are PollOption.Id values, not positions, so reordering or inserting options keeps
	/// existing votes pointing at the right choices. A single-choice poll expects exactly one id
	/// here.
	/// </summary>
	public List<string> OptionIds { get; set; } = new();
	public DateTime VotedAt { get; set; }
}

public class PollVoteRequest
{
	public List<string> OptionIds { get; set; } = new();
}
