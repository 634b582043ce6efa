using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FendeVio.Models;
using FendeVio.Models.Json;

namespace FendeVio.Data.Services;

/// <summary>
/// Detects whether a pending offline edit conflicts with the current server revision of the same job.
/// Compares the serialized payloads of the affected elevations; when no affected elevation ids are
/// known, the edit is treated as conflicting.
/// </summary>
public static class RemoteJobConflictDetector
{
	public static bool Overlaps(Job? serverJob, Job? pendingJob, IReadOnlyList<string>? affectedElevationIds)
	{
		// A missing job on either side never counts as a conflict.
		if (pendingJob is null || serverJob is null) { return false; }

		if (affectedElevationIds is null || affectedElevationIds.Count == 0)
		{
			return true;
		}

		var settings = JsonSettings.CreateJsonSettings();
		foreach (var id in affectedElevationIds)
		{
			// Blank ids are skipped. If every id is blank, the result is false.
			if (string.IsNullOrWhiteSpace(id)) { continue; }

			var serverElevation = serverJob.Elevations.FirstOrDefault(e => e.Id == id);
			var pendingElevation = pendingJob.Elevations.FirstOrDefault(e => e.Id == id);

			// An elevation missing on one side becomes JSON null, so an add or a removal counts as
			// a change. Missing on both sides compares equal.
			var serverToken = serverElevation is null
				? JValue.CreateNull()
				: JToken.Parse(JsonConvert.SerializeObject(serverElevation, settings));
			var pendingToken = pendingElevation is null
				? JValue.CreateNull()
				: JToken.Parse(JsonConvert.SerializeObject(pendingElevation, settings));

			// The first differing elevation ends the scan.
			if (!JToken.DeepEquals(serverToken, pendingToken))
			{
				return true;
			}
		}

		return false;
	}
}
