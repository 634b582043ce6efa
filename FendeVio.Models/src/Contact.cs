namespace FendeVio.Models
{
    /// <summary>
    /// A person or company a job names (architect, developer, contractor) or the user's own company,
    /// as shown in report headers.
    /// </summary>
    public class Contact
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string CompanyName { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

        /// <summary>
        /// The whole address as one multi-line text.
        /// </summary>
        public string Address { get; set; }

        public byte[] Logo { get; set; }

        public ContactType Type { get; set; }
    }
}
