/*
 * Turns one audit record into read-only display fields for a change-log row: timestamps normalized
 * to UTC and local time, a resolved actor name and tooltip, and a one-line summary of the field
 * changes capped at 2000 characters. The summary is built once in the constructor. The structured
 * detail groups are built from the same change list only when Groups is first read, then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Editor.ChangeLog
{
	/// <summary>
	/// One row of the project audit log, with display text and a summary of its field changes.
	/// </summary>
	public sealed class AuditActivityRow
	{
		/// <summary>
		/// Summary cap. The loop stops after the change that brings the text to this length, and
		/// longer text is cut to exactly this many characters plus an ellipsis.
		/// </summary>
		private const int SUMMARY_MAX_CHARS = 2000;

		private readonly List<AuditFieldChange> _changes;
		private readonly string _collectionName;
		/// <summary>
		/// Null until Groups is first read, then filled once and reused.
		/// </summary>
		private IReadOnlyList<ChangeLogChangeGroup> _groups;

		public AuditActivityRow(AuditRecordListItem item, IReadOnlyDictionary<string, string> userNames)
		{
			Id               = item.Id;
			// Utc and Unspecified timestamps are taken as already UTC and only relabeled. Only
			// Local times are converted, so an unspecified 10:00 stays 10:00 UTC instead of being
			// shifted by the machine's offset.
			TimestampUtc     = item.Timestamp.Kind != DateTimeKind.Local ? DateTime.SpecifyKind(item.Timestamp, DateTimeKind.Utc) : item.Timestamp.ToUniversalTime();
			TimestampLocal   = TimestampUtc.ToLocalTime();
			// "g" is the current culture's short date plus short time pattern.
			When             = TimestampLocal.ToString("g");
			var actor        = ChangeLogActorResolver.Resolve(item.UserId, userNames, ChangeLogActorResolver.TryPublicApiActor(item.Changes));
			User             = actor.Name;
			UserTooltip      = actor.Tooltip;
			Action           = item.Action.ToString();
			Collection       = item.CollectionName ?? "";
			EntityId         = item.EntityId ?? "";
			Origin           = item.Origin ?? "";
			ItemCount        = item.ItemCount;
			ItemCountText    = item.ItemCount?.ToString() ?? "";
			Summary          = BuildSummary(item);
			// Falls back to an empty list so Groups never hands null changes to the presenter.
			_changes         = item.Changes ?? new List<AuditFieldChange>();
			_collectionName  = item.CollectionName;
		}

		public string Id { get; }
		public DateTime TimestampUtc { get; }
		public DateTime TimestampLocal { get; }
		public string When { get; }
		public string User { get; }
		public string UserTooltip { get; }
		public string Action { get; }
		public string Collection { get; }
		public string EntityId { get; }
		public string Origin { get; }
		public int? ItemCount { get; }
		public string ItemCountText { get; }
		public string Summary { get; }

		/// <summary>Structured change groups shown in the detail panel, memoized on first access.</summary>
		public IReadOnlyList<ChangeLogChangeGroup> Groups =>
			_groups ?? (_groups = ChangeLogChangePresenter.Present(
				_changes, null, string.Equals(_collectionName, "Jobs", StringComparison.Ordinal)));

		private static string BuildSummary(AuditRecordListItem item)
		{
			// Precedence: the truncation flag, then a parse failure, then an empty change list,
			// then per-change text.
			if (item.DeltaTruncated)
			{
				return "Delta was too large to store.";
			}

			if (item.FlattenFailed)
			{
				return "Could not parse this change.";
			}

			if (item.Changes == null || item.Changes.Count == 0)
			{
				// With no changes the row shows the item count, for example "3 items", or an empty
				// string when there is no count.
				return item.ItemCount.HasValue ? $"{item.ItemCount} items" : "";
			}

			var sb = new System.Text.StringBuilder();
			foreach (var change in item.Changes)
			{
				// Null entries, entries without a path, and lastModified stamps are left out of
				// the summary.
				if (change?.Path == null || IsLastModified(change.Path))
				{
					continue;
				}

				if (sb.Length > 0)
				{
					sb.Append("; ");
				}

				sb.Append(change.Path);
				sb.Append(' ');
				// Example: an add at /name with After "A" gives "/name → A", and a remove with
				// Before "B" gives "/name B →". Any other operation shows both sides.
				sb.Append(change.Operation switch
				{
					"add" => "→ " + change.After,
					"remove" => change.Before + " →",
					_ => change.Before + " → " + change.After
				});

				// The check runs after appending, so the text can overshoot the cap by one change
				// before the final trim.
				if (sb.Length >= SUMMARY_MAX_CHARS)
				{
					break;
				}
			}

			// Reached when every change was skipped, for example when there were only lastModified
			// edits, so it falls back the same way as an empty list.
			if (sb.Length == 0)
			{
				return item.ItemCount.HasValue ? $"{item.ItemCount} items" : "";
			}

			// Example: a 2150-character summary becomes its first 2000 characters followed by "…".
			return sb.Length <= SUMMARY_MAX_CHARS ? sb.ToString() : sb.ToString(0, SUMMARY_MAX_CHARS) + "…";
		}

		private static bool IsLastModified(string path)
		{
			// Matches "/lastModified" and nested paths such as "/items/0/lastModified", ignoring
			// case.
			return path.Equals("/lastModified", StringComparison.OrdinalIgnoreCase)
			       || path.EndsWith("/lastModified", StringComparison.OrdinalIgnoreCase);
		}
	}

}
