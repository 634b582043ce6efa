using System;

namespace FendeVio.Models
{
	/// <summary>
	/// An independent deep copy used only while generating metadata. Subsystems that resolve
	/// references can safely mutate pricing and location state without changing the user's working job.
	/// </summary>
	public sealed class MetadataJobSnapshot
	{
		private MetadataJobSnapshot(Job job)
		{
			Job = job;
		}

		/// <summary>The isolated copy to summarize, never the active Job.</summary>
		public Job Job { get; }

		/// <summary>Creates an independent working copy of the supplied job.</summary>
		public static MetadataJobSnapshot CreateFrom(Job job)
		{
			if (job == null)
				throw new ArgumentNullException(nameof(job));

			// Round-tripping through JSON gives an object graph that shares no references with the
			// original job.
			return new MetadataJobSnapshot(Job.FromJson(job.ToMetadataGenerationJson()));
		}
	}
}
