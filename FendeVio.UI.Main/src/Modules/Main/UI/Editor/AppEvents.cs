/*
 * Declares the Prism pub/sub event types that editor components publish and subscribe to. They
 * announce part and vendor changes, the fraction/decimal toggle, opened elevations and jobs, job
 * syncs and updates, and requests to open a job by id. The file also declares a result object for
 * job-open attempts.
 */
using Prism.Events;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Common;

namespace FendeVio.Modules.Main.UI.Editor;

public class PartAddedEvent : PubSubEvent;

public class AvailableVendorsChangedEvent : PubSubEvent;

public class FractionDecimalChangedEvent : PubSubEvent<bool>;

/// <summary>
/// The success constructor sets Succeeded and Job. The failure constructor leaves Succeeded false
/// and Job null, and fills in the failure type and message. Neither constructor sets
/// WasAlreadyOpen, so callers must set it after construction.
/// </summary>
internal class OpenJobResult {
	public OpenJobResult(Job job) {
		Succeeded = true;
		Job = job;
	}

	public OpenJobResult(string failureType, string failureMessage) {
		FailureType = failureType;
		FailureMessage = failureMessage;
	}

	public Job? Job { get; set; }
	public bool Succeeded { get; set; }
	public bool WasAlreadyOpen { get; set; }
	public string? FailureType { get; set; }
	public string? FailureMessage { get; set; }
}

public class ElevationOpenedEvent : PubSubEvent<ElevationWrapper> { }

public class OpenJobRequestMessage : PubSubEvent<OpenJobRequestMessageArgs> { }

public class OpenJobRequestMessageArgs
{
    public OpenJobRequestMessageArgs(string jobId)
    {
        JobId = jobId;
    }

    public string JobId { get; set; }
}

public class JobOpenedEvent : PubSubEvent<Job> { }

public class JobContentSyncedEvent : PubSubEvent<Job> { }

public class JobUpdatedEvent : PubSubEvent<Job> { }
