using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
    /// <summary>
    /// The open job is sent along with the report, and the attachment goes inline as raw bytes.
    /// </summary>
    public class BugReport
    {
        /// <summary>
        /// Unlike the other text fields, CallbackNumber has no empty default and may be null.
        /// </summary>
        public string CallbackNumber { get; set; }

        public string Subject { get; set; } = string.Empty;
        
        public string Message { get; set; } = string.Empty;

        public string VendorName { get; set; } = string.Empty;
        
        /// <summary>
        /// The current job open when the report is created.
        /// This can be used for diagnostic tool usage.
        /// </summary>
        public Job Job { get; set; }

        public bool IsConfigurationIssueReport { get; set; }

        /// <summary>
        /// Indicates the user selected a predefined bug report
        /// </summary>
        public bool? IsPredefined { get; set; }

        /// <summary>
        /// Represents the attachment file as raw data stored in bytes.
        /// </summary>
        public byte[] AttachmentData { get; set; }

        /// <summary>
        /// The original file name of the attachment.
        /// </summary>
        public string AttachmentFileName { get; set; }

        /// <summary>
        /// The MIME content type of the attachment.
        /// </summary>
        public string AttachmentContentType { get; set; }
    }
}
