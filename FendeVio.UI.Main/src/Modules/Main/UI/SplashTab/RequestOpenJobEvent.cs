/*
 * Prism event plus its argument record, which holds the splash option chosen and, for a listed
 * job, that job's id; otherwise the id is null.
 */
using Prism.Events;

namespace FendeVio.Modules.Main.UI.SplashTab
{
    // Event Args class
    public class RequestOpenJobEventArgs : System.EventArgs
    {
        public RequestOpenJobEventArgs(string selectedOption, string jobId = null)
        {
            SelectedOption = selectedOption;
            JobId = jobId;
        }

        public string SelectedOption { get; }

        public string JobId { get; }
    }

    // Event class
    public class RequestOpenJobEvent : PubSubEvent<RequestOpenJobEventArgs>
    {
    }
}
