/*
 * Defines a Prism pub/sub event whose payload carries a selected option string and a job id, which
 * is null when the publisher omits it.
 */
using System;
using Prism.Events;

namespace FendeVio.Modules.Main.UI.PatchNotes
{
    public class RequestOpenJobEventArgs : EventArgs
    {
        public RequestOpenJobEventArgs(string selectedOption, string jobId = null)
        {
            SelectedOption = selectedOption;
            JobId = jobId;
        }

        public string SelectedOption { get; }
        public string JobId { get; }
    }

    public class RequestOpenJobEvent : PubSubEvent<RequestOpenJobEventArgs> { }
}
