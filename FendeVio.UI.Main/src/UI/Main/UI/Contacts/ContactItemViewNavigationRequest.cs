using FendeVio.UI.Common.UI;

namespace FendeVio.UI.Main.UI.Contacts
{
    /// <summary>
    /// What ContactItemView opens on: a new contact (optionally copied from Contact) or an edit of
    /// Contact.
    /// </summary>
    public class ContactItemViewNavigationRequest
    {
        public ContactItemViewNavigationRequest(ModificationMode mode, ContactViewModel contact, bool isMyCompany = false)
        {
            Mode = mode;
            Contact = contact;
            IsMyCompany = isMyCompany;
        }

        public ModificationMode Mode { get; }

        public ContactViewModel Contact { get; }

        /// <summary>
        /// For a new contact: whether it starts as the team's My Company.
        /// </summary>
        public bool IsMyCompany { get; }
    }
}
