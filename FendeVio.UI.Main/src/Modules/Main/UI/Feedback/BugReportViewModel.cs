/*
 * Backs the bug report form: it holds a subject, a message, a callback number and one optional
 * attachment, validates them with FluentValidation, and posts a BugReport through the API client.
 * BrowseFile runs a chosen file through ValidateFile (extension whitelist, name check,
 * leading-byte signature) and a size cap before it stores the file's bytes, MIME type and, for
 * images, a preview. ClearAttachment resets those together. SubmitBugReport copies the form, the
 * attachment and any current job into the report, and IsBusy gates SubmitCommand while it runs.
 * ApiException failures with a status above 500 show a toast; other failures go to the error
 * logger.
 */
using Prism.Commands;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Contracts;
using static FendeVio.Data.Helpers;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.Modules.Main.Services;
using FluentValidation;
using ToastNotifications;
using ToastNotifications.Messages;
using FluentValidation.Validators;
namespace FendeVio.Modules.Main.UI.Feedback
{
    public class BugReportViewModel : ValidatableViewModel, IWindowManagerAware, INavigationAware, INotifyDataErrorInfo, IToasterAware
    {
        public const string ERROR_SENDING_REPORT_MESSAGE = "Error while submitting user bug report.";
        public const string UI_ERROR_MESSAGE_SERVER_ISSUES = "The API server appears to be having issues. Please try again later or submit a report by email to support@bidsupport.example";
        private readonly IErrorLogger _errorLogger;
        private readonly IApiClient _apiClient;
        private readonly IAppService _appService;
        public string Title { get; set; } = "Send a Bug Report";

        private string _subject = string.Empty;
        private string _message = string.Empty;
        private string _callbackNumber;
        private bool _isBusy;

        /// <summary>
        /// Dependencies arrive through the constructor; the validator assigned here goes into the
        /// inherited Validator property, which the Validate override below runs.
        /// </summary>
        public BugReportViewModel(IErrorLogger errorLogger, IApiClient apiClient, IAppService appService)
        {
            _errorLogger = errorLogger;
            _apiClient = apiClient;
            _appService = appService;
            Validator = new BugReportViewModelValidator();
        }

        /// <summary>
        /// WindowManager and the toasters are settable properties filled from outside. Every
        /// toaster call uses ?., so a missing QuickToaster skips the message, while WindowManager
        /// is dereferenced directly after a successful submit.
        /// </summary>
        public IWindowManager WindowManager { get; set; }
        public Notifier Toaster { get; set; }
        public Notifier QuickToaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }

        /// <summary>
        /// Returning true lets Prism reuse an existing instance of this view model for navigation
        /// requests instead of creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext) { }

        public void OnNavigatedTo(NavigationContext navigationContext) { }

        /// <summary>
        /// Each setter uses SetProperty, which raises change notification only when the value
        /// differs.
        /// </summary>
        public string Subject { get => _subject; set => SetProperty(ref _subject, value); }
        public string Message { get => _message; set => SetProperty(ref _message, value); }
        public string CallbackNumber { get => _callbackNumber; set => SetProperty(ref _callbackNumber, value); }
        /// <summary>
        /// SubmitCommand observes IsBusy, so the submit command's CanExecute follows it.
        /// </summary>
        public bool IsBusy { get => _isBusy; set => SetProperty(ref _isBusy, value); }

        // Attachment properties
        private string _attachmentFileName;
        private BitmapImage _attachmentPreview;
        /// <summary>
        /// Raw bytes and content type are held apart from AttachmentFileName; ClearAttachment resets
        /// them with the name and preview, so a removed file is not sent.
        /// </summary>
        internal byte[] _attachmentBytes;
        internal string _attachmentContentType;

        /// <summary>
        /// Stores the full path picked in the dialog. The two derived properties are re-raised on
        /// every set because they have no backing fields of their own.
        /// </summary>
        public string AttachmentFileName
        {
            get => _attachmentFileName;
            set
            {
                SetProperty(ref _attachmentFileName, value);
                RaisePropertyChanged(nameof(HasAttachment));
                RaisePropertyChanged(nameof(AttachmentDisplayName));
            }
        }

        public bool HasAttachment => !string.IsNullOrEmpty(AttachmentFileName);

        /// <summary>
        /// A path ending in \app.log shows as app.log; a null or empty name shows the placeholder
        /// text.
        /// </summary>
        public string AttachmentDisplayName => HasAttachment ? System.IO.Path.GetFileName(AttachmentFileName) : "No file selected";

        public BitmapImage AttachmentPreview
        {
            get => _attachmentPreview;
            set => SetProperty(ref _attachmentPreview, value);
        }

        private DelegateCommand _browseFileCommand;
        /// <summary>
        /// Created lazily on first access and then reused.
        /// </summary>
        public DelegateCommand BrowseFileCommand => _browseFileCommand ??= new DelegateCommand(BrowseFile);

        private DelegateCommand _removeFileCommand;
        public DelegateCommand RemoveFileCommand => _removeFileCommand ??= new DelegateCommand(RemoveFile);

        private DelegateCommand _submitCommand;
        /// <summary>
        /// Disabled while IsBusy is true; ObservesProperty re-queries CanExecute whenever IsBusy
        /// changes, which blocks a second submit while one is in flight.
        /// </summary>
        public DelegateCommand SubmitCommand => _submitCommand ??= new DelegateCommand(SubmitBugReport, () => !IsBusy).ObservesProperty(() => IsBusy);

        private void BrowseFile()
        {
            try
            {
                var openFileDialog = new Microsoft.Win32.OpenFileDialog
                {
                    Title = "Select a file to attach",
                    Filter = "All supported files|*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.pdf;*.txt;*.log;*.doc;*.docx|" +
                            "Images|*.png;*.jpg;*.jpeg;*.gif;*.bmp|" +
                            "Documents|*.pdf;*.doc;*.docx|" +
                            "Text files|*.txt;*.log|" +
                            "All files|*.*"
                };

                // ShowDialog returns bool?, and only an explicit true proceeds; cancelling leaves
                // the current attachment untouched.
                if (openFileDialog.ShowDialog() == true)
                {
                    // ValidateFile shows its own toast on rejection, so this path just returns and
                    // keeps any previous attachment.
                    if (!ValidateFile(openFileDialog.FileName))
                    {
                        return;
                    }

                    // Check file size
                    FileInfo fileInfo = new FileInfo(openFileDialog.FileName);
                    // The limit is 2 MB (2,097,152 bytes) for image extensions and 5 MB
                    // (5,242,880) otherwise, and the comparison below is strict: a 3 MB PDF is
                    // accepted, while a 3 MB PNG or an image of exactly 2,097,152 bytes is
                    // rejected.
                    long fileSizeInBytes = fileInfo.Length;

                    // Different size limits for images vs other files
                    int maxSizeBytes = IsImageFile(fileInfo.Extension) ? 2 * 1024 * 1024 : 5 * 1024 * 1024;

                    if (fileSizeInBytes < maxSizeBytes)
                    {
                        // Cleared first so that a failure part-way through, such as ReadAllBytes
                        // throwing, never pairs the previous file's bytes with the new name; the
                        // catch then toasts and the attachment stays empty.
                        ClearAttachment();

                        // Load the file as bytes
                        _attachmentBytes = File.ReadAllBytes(openFileDialog.FileName);
                        // Set after the bytes are read, so HasAttachment turns true only once the
                        // data exists.
                        AttachmentFileName = openFileDialog.FileName;
                        _attachmentContentType = GetMimeType(fileInfo.Extension);

                        // Try to create image preview
                        if (IsImageFile(fileInfo.Extension))
                        {
                            // The preview is built from the image at its own width and height. If
                            // decoding throws here, the catch toasts, but the bytes, name and
                            // content type set above are kept, and the preview stays null from
                            // ClearAttachment.
                            var img = Image.FromFile(openFileDialog.FileName);
                            var resized = ResizeImage(img, img.Width, img.Height);
                            AttachmentPreview = resized.ToBitmapImage();
                        }
                        else
                        {
                            AttachmentPreview = null;
                        }
                    }
                    else
                    {
                        // Repeats the image test so the message names the limit that applied.
                        string sizeDescription = IsImageFile(fileInfo.Extension) ? "2 MB" : "5 MB";
                        QuickToaster?.ShowError($"The selected file is larger than {sizeDescription}. Please choose a smaller file.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Dialog, I/O and imaging errors alike end here and are reported with the
                // exception message in a toast.
                QuickToaster?.ShowError($"Error loading file: {ex.Message}");
            }
        }

        // Extension whitelist
        private static readonly HashSet<string> AllowedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".png", ".jpg", ".jpeg", ".gif", ".bmp",        // Images
            ".pdf",                                        // Documents
            ".txt", ".log",                                // Text files
            ".doc", ".docx"                                // Microsoft Office
        };

        // MIME type mapping
        private static readonly Dictionary<string, string> MimeTypeMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" },
            { ".bmp", "image/bmp" },
            { ".pdf", "application/pdf" },
            { ".txt", "text/plain" },
            { ".log", "text/plain" },
            { ".doc", "application/msword" },
            { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" }
        };

        /// <summary>
        /// Setting AttachmentFileName to null also raises HasAttachment and AttachmentDisplayName,
        /// so the UI shows the placeholder again.
        /// </summary>
        private void ClearAttachment()
        {
            AttachmentFileName = null;
            AttachmentPreview = null;
            _attachmentBytes = null;
            _attachmentContentType = null;
        }

        /// <summary>
        /// Checks run in order (whitelist, name, signature) and stop at the first failure, each
        /// with its own toast. The whitelist compares case-insensitively, so .PNG passes. The name
        /// check also rejects any name containing two consecutive dots, such as a..b.txt.
        /// Exceptions raised here, for example while building FileInfo, become a toast and false.
        /// </summary>
        private bool ValidateFile(string filePath)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(filePath);

                // 1. Check if file extension is allowed
                if (!AllowedExtensions.Contains(fileInfo.Extension))
                {
                    QuickToaster?.ShowError("File type not allowed. Please select an image, PDF, text file, or Word document.");
                    return false;
                }

                // 2. Validate path (prevent directory traversal)
                if (fileInfo.Name.Contains("..") || fileInfo.Name.Contains("/") || fileInfo.Name.Contains("\\"))
                {
                    QuickToaster?.ShowError("Invalid file name detected.");
                    return false;
                }

                // 3. Check that the file content matches its extension
                if (!ValidateFileSignature(filePath, fileInfo.Extension))
                {
                    QuickToaster?.ShowError("File content doesn't match its extension. This may be a security risk.");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError($"File validation error: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Compares the first bytes of the file with the fixed header for its extension. The
        /// extension is lowercased because the switch is case-sensitive while the whitelist is not.
        /// The buffer starts zeroed, so a file shorter than the header keeps zeros and fails. Text
        /// types pass without inspection, unlisted extensions return false, and any I/O error also
        /// returns false.
        /// </summary>
        private bool ValidateFileSignature(string filePath, string extension)
        {
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    byte[] buffer = new byte[8]; // Read first 8 bytes for signature check
                    fs.Read(buffer, 0, 8);

                    switch (extension.ToLower())
                    {
                        case ".png":
                            // PNG signature: 89 50 4E 47 0D 0A 1A 0A
                            return buffer[0] == 0x89 && buffer[1] == 0x50 && buffer[2] == 0x4E && buffer[3] == 0x47;

                        case ".jpg":
                        case ".jpeg":
                            // JPEG signature: FF D8 FF
                            return buffer[0] == 0xFF && buffer[1] == 0xD8 && buffer[2] == 0xFF;

                        case ".pdf":
                            // PDF signature: 25 50 44 46 (%PDF)
                            return buffer[0] == 0x25 && buffer[1] == 0x50 && buffer[2] == 0x44 && buffer[3] == 0x46;

                        case ".gif":
                            // GIF signature: 47 49 46 38 (GIF8)
                            return buffer[0] == 0x47 && buffer[1] == 0x49 && buffer[2] == 0x46 && buffer[3] == 0x38;

                        case ".bmp":
                            // BMP signature: 42 4D (BM)
                            return buffer[0] == 0x42 && buffer[1] == 0x4D;

                        case ".txt":
                        case ".log":
                        case ".rtf":
                            return true; // For simplicity, we're assuming text files are valid

                        case ".doc":
                            // Old Word format: D0 CF 11 E0 A1 B1 1A E1
                            return buffer[0] == 0xD0 && buffer[1] == 0xCF && buffer[2] == 0x11 && buffer[3] == 0xE0;

                        case ".docx":
                            // DOCX is actually a ZIP file with signature: 50 4B 03 04
                            return buffer[0] == 0x50 && buffer[1] == 0x4B && buffer[2] == 0x03 && buffer[3] == 0x04;

                        default:
                            return false;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Case-insensitive through ToLower; it decides both the size limit and whether a preview
        /// is built.
        /// </summary>
        private bool IsImageFile(string extension)
        {
            string ext = extension.ToLower();
            return ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".gif" || ext == ".bmp";
        }

        /// <summary>
        /// The lookup is case-insensitive and returns null for an unmapped extension; after
        /// ValidateFile that does not occur, because the map covers every whitelisted extension.
        /// </summary>
        private string GetMimeType(string extension)
        {
            if (MimeTypeMap.TryGetValue(extension, out var mimeType))
            {
                return mimeType;
            }
            return null;
        }

        private void RemoveFile()
        {
            ClearAttachment();
        }

        /// <summary>
        /// Declared async void because it is the command handler, so every exception is caught
        /// inside. IsBusy is set before validation, and the finally resets it on every exit,
        /// including the early return.
        /// </summary>
        private async void SubmitBugReport()
        {
            try
            {
                IsBusy = true;
                // Validate() comes from the base class; on failure no request is sent.
                if (!Validate())
                {
                    return;
                }

                var bugReport = new BugReport();
                bugReport.Subject = Subject;
                bugReport.Message = Message;
                bugReport.CallbackNumber = CallbackNumber;

                // Include attachment
                bugReport.AttachmentData = _attachmentBytes;
                // Only the file name is sent, never the local folder path; with no attachment, the
                // bytes and content type are null as well.
                bugReport.AttachmentFileName = HasAttachment ? Path.GetFileName(AttachmentFileName) : null;
                bugReport.AttachmentContentType = _attachmentContentType;;

                // Job details are added only when the app service has a current job; VendorName
                // falls back to an empty string.
                if (_appService?.Job != null)
                {
                    bugReport.VendorName = _appService?.Job?.VendorName ?? "";
                    bugReport.Job = _appService?.Job.DeepCopy();
                }
                await _apiClient.BugReports.SubmitAsync(bugReport);

                // MessageBox.Show blocks until the user closes it, so GoBack runs only after a
                // successful send and that acknowledgement.
                MessageBox.Show("Bug report sent successfully.");
                WindowManager.GoBack();
            }
            catch (ApiException ex)
            {
                // Status codes above 500 are treated as server trouble and only shown to the user;
                // any other ApiException is wrapped with the fixed message and logged together
                // with its status code.
                if (ex.StatusCode > 500)
                {
                    QuickToaster?.ShowError(UI_ERROR_MESSAGE_SERVER_ISSUES);
                }
                else
                {
                    _errorLogger.Catch2(new Exception(ERROR_SENDING_REPORT_MESSAGE,ex), true, new Dictionary<string, dynamic>()
                    {
                        { "Response.StatusCode", ex.StatusCode }
                    });
                }
            }
            catch (Exception ex)
            {
                // Any non-API failure is wrapped and logged the same way, without a status code.
                _errorLogger.Catch2(new Exception(ERROR_SENDING_REPORT_MESSAGE,ex), true);
            }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// An empty or null name validates every rule; otherwise MemberNameValidatorSelector limits
        /// the run to the rules for that one property.
        /// </summary>
        protected override FluentValidation.Results.ValidationResult Validate(string propertyName)
        {
            var context = string.IsNullOrEmpty(propertyName)
                ? new ValidationContext<BugReportViewModel>(this)
                : new ValidationContext<BugReportViewModel>(this,
                   new FluentValidation.Internal.PropertyChain(),
                   new FluentValidation.Internal.MemberNameValidatorSelector(new[] { propertyName })
                );
            return Validator.Validate(context);
        }
    }

    public class BugReportViewModelValidator : AbstractValidator<BugReportViewModel>
    {
        public BugReportViewModelValidator()
        {
            // Subject is required with at most 90 characters, and Message is required with at most
            // 10,000; the callback number and the attachment have no rules.
            RuleFor(r => r.Subject).NotEmpty().MaximumLength(90);
            RuleFor(r => r.Message).NotEmpty().MaximumLength(10000);
        }
    }
}
