/*
 * Backs the error dialog. It takes a title, message and error details from the dialog parameters
 * and offers three commands: copy the details to the clipboard, start a support email, or close.
 * The copy and email commands catch their own exceptions and log them, so a failure never reaches
 * the user.
 */
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Windows;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.Controls.Errors
{
    public class ErrorMessageViewModel : ViewModelBase, IDialogAware
    {
        private readonly ILog logger;

        /// <summary>
        /// Overwritten in OnDialogOpening, which falls back to "Unexpected Error" when no title is
        /// passed.
        /// </summary>
        private string _Title = "FendeVio Error";
        private string _ErrorDetails;
        private string _Message;

        private RelayCommand _copyToClipboardCommand;
        private RelayCommand _sendToSupportCommand;
        private RelayCommand _closeCommand;

        public ErrorMessageViewModel()
        {
            logger = LogManager.GetLogger("ErrorMessageViewModel");
        }

        /// <summary>
        /// Not set or read anywhere in this class.
        /// </summary>
        private Exception Exception { get; set; }

        /// <summary>
        /// Raised with null by CloseCommand to ask the dialog host to close this dialog.
        /// </summary>
        public event Action<object> RequestClose;

        public string Title
        {
            get { return _Title; }
            set { Set(ref _Title, value); }
        }

        public string ErrorDetails
        {
            get { return _ErrorDetails; }
            set { Set(ref _ErrorDetails, value); }
        }

        public string Message
        {
            get { return _Message; }
            set { Set(ref _Message, value); }
        }

        /// <summary>
        /// Created on first access and cached, so bindings always get the same command instance.
        /// </summary>
        public RelayCommand CopyToClipboardCommand
        {
            get
            {
                return _copyToClipboardCommand ?? (_copyToClipboardCommand = new RelayCommand(() =>
                {
                    try
                    {
                        Clipboard.SetText(this.ErrorDetails);
                    }
                    catch (Exception ex)
                    {
                        // Clipboard failures are logged and the dialog stays open.
                        logger.Error(ex.Message, ex);
                    }
                }));
            }
        }

        public RelayCommand SendToSupportCommand
        {
            get
            {
                return _sendToSupportCommand ?? (_sendToSupportCommand = new RelayCommand(() =>
                {
                    try
                    {
                        string escapedTitle;

                        // Adds the product prefix only once. For example, "Unexpected Error"
                        // becomes the subject "FendeVio Error: Unexpected Error", while a title
                        // that already starts with "FendeVio Error" is kept as it is.
                        if (Title.StartsWith("FendeVio Error"))
                        {
                            escapedTitle = Uri.EscapeDataString(Title ?? "");
                        }
                        else
                        {
                            escapedTitle = Uri.EscapeDataString("FendeVio Error: " + Title);
                        }

                        // Uri.EscapeDataString percent-encodes spaces, ampersands and line breaks,
                        // so the details cannot split the subject or body query fields.
                        string escapedErrorDetails = Uri.EscapeDataString(ErrorDetails);

                        // Process.Start on a mailto URI hands the message to the system's default
                        // mail handler.
                        Process.Start("mailto:support@help-desk.example?subject=" + escapedTitle + "&body=" + escapedErrorDetails);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex.Message, ex);
                    }
                }));
            }
        }

        public RelayCommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new RelayCommand(() =>
                {
                    this.RequestClose(null);
                }));
            }
        }

        /// <summary>
        /// Closing is never vetoed.
        /// </summary>
        public bool CanCloseDialog()
        {
            return true;
        }

        /// <summary>
        /// Maps the "errorMessage" parameter to ErrorDetails, which is the text copied and emailed.
        /// Message is only displayed.
        /// </summary>
        public void OnDialogOpening(DialogParameters parameters)
        {
            this.Title = parameters.GetValue<string>("title") ?? "Unexpected Error";
            this.Message = parameters.GetValue<string>("message");
            this.ErrorDetails = parameters.GetValue<string>("errorMessage");
        }
    }
}
