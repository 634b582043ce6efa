/*
 * Editable, bindable copy of a Contact. One constructor copies each field of a Contact into the
 * matching properties, and Model builds a fresh Contact from whatever the properties hold at that
 * moment. The view model keeps no reference to the Contact it came from, so edits leave that
 * object alone and reach callers only through the object Model returns. Every property writes its
 * backing field through the base class's Set method.
 */
using FendeVio.Entities;
using FendeVio.UIFramework.Mvvm;

namespace FendeVio.ViewModels
{
    public class ContactViewModel
        : ValidatableViewModel
    {
        private int _Id;
        private string _Company;
        private string _BusinessType;
        private string _PrimaryContact;
        private string _Phone;
        private string _Fax;
        private string _Mobile;
        private string _Email;
        private string _Address1;
        private string _Address2;
        private string _Address3;
        private string _Notes;
        private string _Url;

        /// <summary>
        /// Leaves every property at its default (Id 0, strings null), for filling in a new contact
        /// from scratch.
        /// </summary>
        public ContactViewModel()
        {

        }

        /// <summary>
        /// The argument must not be null, because every field is read from it at once.
        /// </summary>
        public ContactViewModel(Contact contact)
        {
            ToViewModel(contact);
        }

        private void ToViewModel(Contact contact)
        {
            // Values go through the property setters rather than the backing fields, so each
            // assignment passes through Set just as a user edit would.
            Company = contact.Company;
            Id = contact.Id;
            PrimaryContact = contact.PrimaryContact;
            Phone = contact.Phone;
            Fax = contact.Fax;
            Email = contact.Email;
            Mobile = contact.Mobile;
            BusinessType = contact.BusinessType;
            Address1 = contact.Address1;
            Address2 = contact.Address2;
            Address3 = contact.Address3;
            Url = contact.Url;
            Notes = contact.Notes;
        }

        /// <summary>
        /// Returns a new instance on each call, so two calls give two separate Contact objects with
        /// equal values. Id is carried through unchanged: a contact loaded with Id 7 comes back
        /// with Id 7.
        /// </summary>
        public Contact Model()
        {
            return new Contact { Id = Id, Company = Company, PrimaryContact = PrimaryContact, Phone = Phone, Fax = Fax, Email = Email, Mobile = Mobile, BusinessType = BusinessType, Address1 = Address1, Address2 = Address2, Address3 = Address3, Url = Url, Notes = Notes };
        }

        #region ViewModel Model Properties

        public int Id
        {
            get { return _Id; }
            set { Set(ref _Id, value); }
        }

        public string Company
        {
            get { return _Company; }
            set { Set(ref _Company, value); }
        }

        public string BusinessType
        {
            get { return _BusinessType; }
            set { Set(ref _BusinessType, value); }
        }

        public string PrimaryContact
        {
            get { return _PrimaryContact; }
            set { Set(ref _PrimaryContact, value); }
        }

        public string Phone
        {
            get { return _Phone; }
            set { Set(ref _Phone, value); }
        }

        public string Fax
        {
            get { return _Fax; }
            set { Set(ref _Fax, value); }
        }

        public string Mobile
        {
            get { return _Mobile; }
            set { Set(ref _Mobile, value); }
        }

        public string Email
        {
            get { return _Email; }
            set { Set(ref _Email, value); }
        }

        public string Address1
        {
            get { return _Address1; }
            set { Set(ref _Address1, value); }
        }

        public string Address2
        {
            get { return _Address2; }
            set { Set(ref _Address2, value); }
        }

        public string Address3
        {
            get { return _Address3; }
            set { Set(ref _Address3, value); }
        }

        public string Notes
        {
            get { return _Notes; }
            set { Set(ref _Notes, value); }
        }

        public string Url
        {
            get { return _Url; }
            set { Set(ref _Url, value); }
        }

        #endregion
    }
}
