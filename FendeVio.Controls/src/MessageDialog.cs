/*
 * Shows error and information messages for the application. Errors and messages go through the
 * form navigation service's ErrorMessageView dialog, while the Show overloads use a plain WPF
 * message box. Error text has a context block with app version, time and user appended, and each
 * error is also logged. Results from the navigation dialog are ignored through empty callbacks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using log4net;
using System.Runtime.InteropServices;
using System.Globalization;
using FendeVio.UIFramework.Dialogs;
using FendeVio.Services;

namespace FendeVio.Controls
{
    [ComVisible(false)]
    [Guid("11850AF0-B70F-4A91-8E00-104F43AB9F75")]
    [ClassInterface(ClassInterfaceType.None)]
    public class MessageDialog : IMessageDialog
    {

        private readonly ILog logger;
        private readonly IFormNavigationService formNavigationService;
        private readonly IAppService appService;

        public MessageDialog(IFormNavigationService formNavigationService, IAppService appService)
        {
            logger = LogManager.GetLogger("MessageDialog");
            this.formNavigationService = formNavigationService;
            this.appService = appService;
        }

        public void ShowError(string title, Exception ex)
        {
            var parameters = new DialogParameters();
            parameters.Add("title", title);
            // The full exception text, stack trace included, is followed by a blank line and the
            // context block. The exception is logged only after the dialog call returns.
            parameters.Add("errorMessage", ex.ToString() + "\r\n\r\n" + GetErrorContext());
            formNavigationService.ShowDialog("ErrorMessageView", parameters, (result) => { });
            logger.Error(title, ex);
        }

        public void ShowError(string title, string errorMessage)
        {
            var parameters = new DialogParameters();
            parameters.Add("title", title);
            parameters.Add("errorMessage", errorMessage + "\r\n\r\n" + GetErrorContext());
            formNavigationService.ShowDialog("ErrorMessageView", parameters, (result) => { });
            logger.Error($"Displayed error -- {title}: {errorMessage}");
        }

        /// <summary>
        /// Builds one "Key: Value" line per entry. The date uses the "f" full date and short time
        /// pattern in en-US, so it reads the same whatever the user's culture.
        /// </summary>
        private string GetErrorContext()
        {
            Dictionary<string, string> errorContext = new Dictionary<string, string>()
            {
                { "App Version", appService.AppVersion.ToString() },
                { "Date/Time", DateTime.Now.ToString("f", CultureInfo.CreateSpecificCulture("en-US")) },
                { "User", appService.User.FullName + " <" + appService.User.LicenseEmail + ">" }
            };

            var sb = new StringBuilder();
            foreach (var kvp in errorContext)
            {
                sb.AppendLine(kvp.Key + ": " + kvp.Value);
            }
            return sb.ToString();
        }

        public void ShowMessage(string title, string message)
        {
            var parameters = new DialogParameters();
            parameters.Add("title", title);
            // Uses the "message" key instead of "errorMessage", appends no context and writes
            // nothing to the log.
            parameters.Add("message", message);
            formNavigationService.ShowDialog("ErrorMessageView", parameters, (result) => { });
        }

        /// <summary>
        /// This is the only overload that returns the user's choice, so callers that need an answer
        /// such as Yes or No use it instead of the navigation dialogs.
        /// </summary>
        public MessageBoxResult Show(string message, string title, MessageBoxButton buttons)
        {
            return MessageBox.Show(message, title, buttons);
        }

        public void Show(string message, string title)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK);
        }

    }
}
