using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace FendeVio.Models
{
	/// <summary>
	/// Represents a batch of navigation events sent to the FendeVio telemetry API.
	/// </summary>
	public class NavigationTelemetryBatch
	{
		/// <summary>
		/// The unique identifier of the user associated with this session.
		/// </summary>
		public string UserId { get; set; }

		/// <summary>
		/// The unique session identifier.
		/// </summary>
		public string SessionId { get; set; }

		/// <summary>
		/// The name of the device running the application.
		/// </summary>
		public string DeviceName { get; set; }

		/// <summary>
		/// Start time of the current session.
		/// </summary>
		public DateTime SessionStartTime { get; set; }

		/// <summary>
		/// List of navigation events grouped together.
		/// </summary>
		public List<NavigationEvent> Events { get; set; } = new List<NavigationEvent>();
	}
}
