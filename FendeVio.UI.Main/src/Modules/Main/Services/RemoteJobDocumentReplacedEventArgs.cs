/*
 * Carries the job that replaced the open document together with the change notification behind it,
 * both fixed at construction.
 */
using FendeVio.Api.Models.Notifications;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Services
{
    public sealed class RemoteJobDocumentReplacedEventArgs : System.EventArgs
    {
        public RemoteJobDocumentReplacedEventArgs(Job job, JobChangedNotification notification)
        {
            Job = job;
            Notification = notification;
        }

        public Job Job { get; }
        public JobChangedNotification Notification { get; }
    }
}
