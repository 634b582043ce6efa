/*
 * Reports exceptions to Raygun through the injected RaygunClient and, where asked, shows them to
 * the user through the message dialog. Catch, Catch2 and Display swallow any exception thrown
 * while logging or displaying, so they never throw to their caller. The Task-returning methods run
 * synchronously and return completed tasks. Because SendInBackground only queues the report,
 * awaiting them does not wait for delivery, whereas LogSync blocks on Send.
 */
using Mindscape.Raygun4Net;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalvaVex.MVVM.Dialogs;
using System.Windows;
using Mindscape.Raygun4Net.Messages;
using Prism.Commands;
using FendeVio.Core.Infrastructure;

namespace FendeVio.Core
{
    public class ErrorLogger : IErrorLogger
    {
        private readonly CalvaVex.MVVM.Dialogs.IMessageDialog _messageDialog;
        private readonly RaygunClient _raygunClient;

        public ErrorLogger(CalvaVex.MVVM.Dialogs.IMessageDialog messageDialog, RaygunClient raygunClient)
        {
            _messageDialog = messageDialog;
            _raygunClient = raygunClient;
        }

        /// <summary>
        /// Logging comes first, so the report is queued even if the dialog then throws.
        /// </summary>
        public Task Catch(Exception e, bool showMessage = true)
        {
            try
            {
                Log(e);
                if (showMessage)
                {
                    _messageDialog.ShowException(e);
                }
                return Task.CompletedTask;
            }
            catch
            {
                return Task.CompletedTask;
            }
        }

        public Task Log(Exception e, Dictionary<string, object> data = null)
        {
            _raygunClient.SendInBackground(e, null, data);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Waits for Send to finish, unlike Log.
        /// </summary>
        public void LogSync(Exception e, Dictionary<string, object> data = null)
        {
            _raygunClient.Send(e, null, data);
        }

        public void Display(Exception e, string title)
        {
            try
            {
                Log(e);
                _messageDialog.ShowError(title, e);
            }
            catch { }
        }

        public void Catch2(Exception e, bool showMessage = true, Dictionary<string, object> data = null)
        {
            try
            {
                Log(e, data);
                if (showMessage)
                {
                    _messageDialog.ShowException(e);
                }
            }
            catch { }
        }

        /// <summary>
        /// The message is wrapped in an Exception that is never thrown. The entries go into its
        /// Data rather than into Raygun's custom-data argument.
        /// </summary>
        public Task LogEventForAnalysis(string message, Dictionary<string, object> data = null)
        {
            var e = new Exception(message);
            if (data != null)
            {
                foreach (KeyValuePair<string, object> kvp in data)
                {
                    // Exception.Data.Add throws if a key is already present; keys taken from a
                    // single dictionary are always distinct.
                    e.Data.Add(kvp.Key, kvp.Value);
                }
            }
           
            _raygunClient.SendInBackground(e);
            return Task.CompletedTask;
        }
    }
}
