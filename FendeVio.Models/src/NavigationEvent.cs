using Newtonsoft.Json;
using System;

namespace FendeVio.Models
{
	/// <summary>
	/// Represents a single navigation event within the enterprise telemetry system.
	/// </summary>
	public class NavigationEvent
	{
		/// <summary>
		/// The unique identifier of the view/component (e.g., "JobView").
		/// </summary>
		public string ViewName { get; set; }

		/// <summary>
		/// The region where the navigation occurred (e.g., "ContentRegion").
		/// </summary>
		public string RegionName { get; set; }

		/// <summary>
		/// The exact timestamp of when the navigation occurred.
		/// </summary>
		public DateTime Timestamp { get; set; }

		/// <summary>
		/// The duration in milliseconds that the previous view was active.
		/// Optional field for advanced behavioral dwell-off-screen analytics.
		/// </summary>
		public int DurationMs { get; set; }

		/// <summary>
		/// The Job ID associated with this view session (if any).
		/// </summary>
		public string JobId { get; set; }

		/// <summary>
		/// The Job Name associated with this view session (if any).
		/// </summary>
		public string JobName { get; set; }
	}
}
