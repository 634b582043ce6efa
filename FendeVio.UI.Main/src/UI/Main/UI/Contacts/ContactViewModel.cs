using System.Windows.Media.Imaging;
using Prism.Mvvm;
using FendeVio.Data;
using FendeVio.Models;

namespace FendeVio.UI.Main.UI.Contacts
{
    /// <summary>
    /// Two-way wrapper over Contact: the constructor copies every field in, and ToModel builds a
    /// fresh Contact from the current values. IsMyCompany is not stored on the contact: it mirrors
    /// the team's My Company setting.
    /// </summary>
    public class ContactViewModel : BindableBase
    {
        private string _id;
        private string _name;
        private string _companyName;
        private string _email;
        private string _phone;
        private string _address;
        private byte[] _logo;
        private ContactType _type;
        private bool _isMyCompany;

        public ContactViewModel()
        {
        }

        public ContactViewModel(Contact contact)
        {
            _id = contact.Id;
            _name = contact.Name;
            _companyName = contact.CompanyName;
            _email = contact.Email;
            _phone = contact.Phone;
            _address = contact.Address;
            _logo = contact.Logo;
            _type = contact.Type;
        }

        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string CompanyName
        {
            get => _companyName;
            set => SetProperty(ref _companyName, value);
        }

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        public string Phone
        {
            get => _phone;
            set => SetProperty(ref _phone, value);
        }

        public string Address
        {
            get => _address;
            set => SetProperty(ref _address, value);
        }

        public ContactType Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        public bool IsMyCompany
        {
            get => _isMyCompany;
            set => SetProperty(ref _isMyCompany, value);
        }

        /// <summary>
        /// The logo as the view shows it; stored as the contact's image bytes.
        /// </summary>
        public BitmapImage Logo
        {
            get => _logo != null && _logo.Length != 0 ? Helpers.ByteArrayToBitmapImage(_logo) : null;
            set
            {
                _logo = value != null ? Helpers.BitmapImageToByteArray(value) : null;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Returns a new Contact each time; edits to it do not flow back into this view model.
        /// </summary>
        public Contact ToModel()
        {
            return new Contact { Id = Id, Name = Name, CompanyName = CompanyName, Email = Email, Phone = Phone, Address = Address, Logo = _logo, Type = Type };
        }

        /// <summary>
        /// A copy sharing nothing editable with this one (the logo bytes are copied too).
        /// </summary>
        public ContactViewModel DeepCopy()
        {
            Contact model = ToModel();
            model.Logo = (byte[])_logo?.Clone();
            return new ContactViewModel(model) { IsMyCompany = IsMyCompany };
        }
    }
}
