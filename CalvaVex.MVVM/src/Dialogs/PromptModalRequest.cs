using ValvoTec.Controls.Icons;

namespace CalvaVex.MVVM.Dialogs
{
    /// <summary>
    /// The button a prompt modal was closed with. The primary button answers OK, Yes or
    /// Affirmative; the second option Other, No or Negative; closing the window or the cancel
    /// button answers Cancel (None).
    /// </summary>
    public enum ModalReturn
    {
        None = 0,
        Cancel = None,
        Primary = 1,
        OK = Primary,
        Ok = Primary,
        Yes = Primary,
        Affirmative = Primary,
        Second = 2,
        OptionTwo = Second,
        Other = Second,
        No = Second,
        Negative = Second,
        Third = 3
    }

    /// <summary>How strongly the prompt modal's primary button is coloured.</summary>
    public enum PromptModalTone
    {
        Normal,
        Destructive,
        Error
    }

    /// <summary>
    /// What a prompt modal shows: title, message, the primary button and optionally a list of
    /// details under a header, a second option with its own details, and the window's size.
    /// </summary>
    public class PromptModalRequest
    {
        public PromptModalRequest(string title, string body, string primaryButtonText)
        {
            Title = title;
            Message = body;
            PrimaryLabel = primaryButtonText;
        }

        public PromptModalRequest(
            string Title,
            string Message,
            string PrimaryLabel,
            string DetailsHeader = null,
            string Details = null,
            string SecondaryLabel = null,
            string SecondaryDetails = null,
            double Width = 420,
            double MinWidth = 300,
            bool AllowScrolling = false,
            double MinScrollHeight = 0,
            double MinScrollWidth = 0,
            PathIconKind HeaderIconKind = PathIconKind.None,
            PromptModalTone Tone = PromptModalTone.Normal)
        {
            this.Title = Title;
            this.Message = Message;
            this.PrimaryLabel = PrimaryLabel;
            this.DetailsHeader = DetailsHeader;
            this.Details = Details;
            this.SecondaryLabel = SecondaryLabel;
            this.SecondaryDetails = SecondaryDetails;
            this.Width = Width;
            this.MinWidth = MinWidth;
            this.AllowScrolling = AllowScrolling;
            this.MinScrollHeight = MinScrollHeight;
            this.MinScrollWidth = MinScrollWidth;
            this.HeaderIconKind = HeaderIconKind;
            this.Tone = Tone;
        }

        public PromptModalRequest(
            string title,
            string message,
            string yesText,
            double windowWidth = 420,
            double windowMinHeight = 0,
            PromptModalTone tone = PromptModalTone.Normal)
        {
            Title = title;
            Message = message;
            PrimaryLabel = yesText;
            Width = windowWidth;
            MinHeight = windowMinHeight;
            Tone = tone;
        }

        public PromptModalRequest(
            string title,
            string message,
            string primaryLabel = "OK",
            string cancelLabel = "Cancel",
            double width = 420,
            double height = double.NaN,
            bool allowClose = true,
            double minWidth = 300,
            double minHeight = 0,
            PathIconKind iconKind = PathIconKind.None,
            PromptModalTone tone = PromptModalTone.Normal)
        {
            Title = title;
            Message = message;
            PrimaryLabel = primaryLabel;
            CancelLabel = cancelLabel;
            Width = width;
            Height = height;
            AllowClose = allowClose;
            MinWidth = minWidth;
            MinHeight = minHeight;
            HeaderIconKind = iconKind;
            Tone = tone;
        }

        public string Title { get; }
        public string Message { get; }
        public string PrimaryLabel { get; }
        public string CancelLabel { get; } = "Cancel";
        public string DetailsHeader { get; }
        public string Details { get; }
        public string SecondaryLabel { get; }
        public string SecondaryDetails { get; }
        /// <summary>A third option's button, answering <see cref="ModalReturn.Third"/>.</summary>
        public string ThirdLabel { get; init; }
        public double Width { get; } = 420;
        public double Height { get; } = double.NaN;
        public double MinWidth { get; } = 300;
        public double MinHeight { get; }
        public bool AllowScrolling { get; }
        public bool AllowClose { get; } = true;
        public double MinScrollHeight { get; }
        public double MinScrollWidth { get; }
        public PathIconKind HeaderIconKind { get; }
        public PromptModalTone Tone { get; }
    }
}
