/*
 * Reports app sessions, screen views, events and exceptions through one analytics client shared by
 * every instance. StartSession has to come first: it creates the client, passes it the email
 * stored by SetUserIdFromEmail, and sends the session start. Until then Client throws
 * InvalidOperationException. EndSession and the Record methods swallow that and any other
 * exception, so calling them early does nothing, while the OptOut property lets the exception
 * reach the caller.
 */
using System;
using System.IO;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using FendeVio.Analytics;
using FendeVio.App.Views;
using AnalyticsClient = FendeVio.Analytics.AnalyticsClient;
using MeasurementConfiguration = FendeVio.Analytics.MeasurementConfiguration;

namespace FendeVioCore
{
    public class AnalyticsServiceWrapper
    {
        /// <summary>
        /// Static, so a session started through one wrapper is active for all of them. Nothing here
        /// sets it back to null, so after EndSession a second StartSession returns early and sends
        /// no new session start.
        /// </summary>
        private static AnalyticsClient _client;
        /// <summary>
        /// Only read by StartSession, so an email set after the session has started is not passed
        /// to the client.
        /// </summary>
        private string _email;

        public AnalyticsServiceWrapper()
        {
        }

        private AnalyticsClient Client
        {
            get
            {
                if (_client == null)
                {
                    throw new InvalidOperationException(
                        "You must call AnalyticsServiceWrapper.StartSession() before recording other activity.");
                }

                return _client;
            }
        }

        public bool SessionIsActive => _client != null;

        public bool IsInitialized => _client != null;

        /// <summary>
        /// Stores analytics data in a fixed subfolder of the user's roaming application-data
        /// folder, and hands the client the dialog prompt as its opt-out callback.
        /// </summary>
        void InitializeClient(string applicationVersion)
        {
            // The user can call this multiple times, so avoid re-initializing if already done.
            if (IsInitialized)
                return;

            string storeDirectory =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CALVOBEX Estimating",
                    "FendeVio", "15.0", "Analytics");

            var configuration = new MeasurementConfiguration("UA-00000000-0", "FendeVio 15", applicationVersion);
            _client = new AnalyticsClient(configuration, storeDirectory, OptOutOfAnalyticsPrompt);
        }


        public void SetUserIdFromEmail(string email)
        {
            _email = email;
        }

        /// <summary>
        /// Blocks on a modal dialog and returns the user's opt-out choice once it closes.
        /// </summary>
        bool OptOutOfAnalyticsPrompt()
        {
            var promptWindow = new AllowAnalyticsDialog();
            promptWindow.ShowDialog();
            return promptWindow.OptOut;
        }

        public bool OptOut
        {
            get => Client.GetOptOut();
            set => Client.SetOptOut(value);
        }

        /// <summary>
        /// Start a new analytics session.
        /// </summary>
        public void StartSession(string applicationVersion)
        {
            try
            {
                if (SessionIsActive)
                    return;

                // If this throws, _client stays null and the next StartSession tries again. If a
                // later step throws, the session counts as active but no start was sent.
                InitializeClient(applicationVersion);
                Client.SetUserIdFromEmail(_email);
                Client.SendSessionActivity(true);
            }
            catch (Exception exc)
            {
                // Eat any exceptions since analytics aren't really important
            }
        }

        /// <summary>
        /// End the analytics session to indicate the FendeVio shut down.
        /// </summary>
        public void EndSession()
        {
            try
            {
                Client.SendSessionActivity(false);
            }
            catch (Exception exc)
            {
            }
        }

        public void RecordException(string errorMessage, bool isFatal = false)
        {
            try
            {
                Client.SendException(errorMessage, isFatal);
            }
            catch (Exception exc)
            {
            }
        }

        public void RecordViewOpened(string screenName)
        {
            try
            {
                Client.SendScreenView(screenName);
            }
            catch (Exception exc)
            {
            }
        }

        /// <summary>
        /// Record an arbitrary event.
        /// </summary>
        public void RecordEvent(string eventName, string category, string label = null)
        {
            try
            {
                Client.SendEvent(eventName, category, label);
            }
            catch (Exception exc)
            {
            }
        }
    }
}
