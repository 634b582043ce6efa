/*
 * Wraps a Vendor model for editing in the UI. Each text and option property reads from and writes
 * straight to Model, raises a change notification, and then calls ValidateProperty with its name
 * and new value; most carry data annotation attributes. Logo converts between the model's byte
 * array and a bitmap, and reading it also switches which of the upload and delete-logo buttons is
 * visible. AddAddress2Command fills Address2 with prompt text through the normal setter.
 */
using System.ComponentModel.DataAnnotations;
using System.Media;
using System.Windows;
using System.Windows.Media.Imaging;
using Prism.Commands;
using Prism.Mvvm;
using FendeVio.Models;
using FendeVio.Modules.Main.Properties;
using static FendeVio.Data.Helpers;

namespace FendeVio.Modules.Main.UI.Vendors
{
    public class VendorWrapper : ValidatableBindableBase
    {
        public Vendor Model { get; set; }

        /// <summary>
        /// Gives the wrapper a new Vendor so that Model is set from the start.
        /// </summary>
        public VendorWrapper()
        {
            Model = new Vendor(null, null);
        }

        /// <summary>
        /// A null vendor throws ArgumentNullException at once, rather than failing on the first
        /// property access.
        /// </summary>
        public VendorWrapper(Vendor vendor)
        {
            Model = vendor ?? throw new System.ArgumentNullException();
        }

        /// <summary>
        /// Read-only: the wrapper offers no way to change the model's Id.
        /// </summary>
        public string Id
        {
            get { return Model.Id; }
        }

        /// <summary>
        /// With AllowEmptyStrings false, null, empty and whitespace-only names all fail the
        /// Required check.
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        public string Name
        {
            get { return Model.Name; }
            set {
                Model.Name = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(Name), value);
            }
        }

        public string Revision
        {
            get { return Model.Revision; }
            set
            {
                Model.Revision = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(Revision), value);
            }
        }

        /// <summary>
        /// MaxLength counts characters, and a null value passes it, so clearing the field is
        /// allowed.
        /// </summary>
        [MaxLength(255)]
        public string Contact
        {
            get { return Model.Contact; }
            set
            {
                Model.Contact = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(Contact), value);
            }
        }

        [MaxLength(30)]
        public string Phone
        {
            get { return Model.Phone; }
            set
            {
                Model.Phone = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(Phone), value);
            }
        }

        [MaxLength(30)]
        public string Fax
        {
            get { return Model.Fax; }
            set
            {
                Model.Fax = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(Fax), value);
            }
        }

        [MaxLength(255)]
        public string Address1
        {
            get { return Model.Address1; }
            set
            {
                Model.Address1 = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(Address1), value);
            }
        }

        [MaxLength(255)]
        public string Address2
        {
            get { return Model.Address2; }
            set
            {
                Model.Address2 = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(Address2), value);
            }
        }

        /// <summary>
        /// EmailAddress checks only the shape of the text; a null value passes it.
        /// </summary>
        [EmailAddress]
        public string Email
        {
            get { return Model.Email; }
            set
            {
                Model.Email = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(Email), value);
            }
        }

        [MaxLength(2083)] // Max IE URL Length
        public string Website
        {
            get { return Model.Website; }
            set
            {
                Model.Website = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(Website), value);
            }
        }

        /// <summary>
        /// The wrapper's name differs from the model's CurrencyCode, so notification and validation
        /// use "Currency".
        /// </summary>
        public string Currency
        {
            get { return Model.CurrencyCode; }
            set
            {
                Model.CurrencyCode = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(Currency), value);
            }
        }

        public PartSuffixStyle PartSuffixStyle
        {
            get { return Model.PartSuffixStyle; }
            set
            {
                Model.PartSuffixStyle = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(PartSuffixStyle), value);
            }
        }

        public bool HasAlternatePartNumbers
        {
            get { return Model.HasAlternatePartNumbers; }
            set
            {
                Model.HasAlternatePartNumbers = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(HasAlternatePartNumbers), value);
            }
        }

        public BitmapImage Logo
        {
            get
            {
                // The null-conditional also covers a null Model, so a missing model, a null image
                // or a zero-length image all lead to the placeholder.
                if (Model?.LogoImage != null && Model?.LogoImage.Length != 0)
                {
                    // Button visibility is set as a side effect of reading Logo, so it changes
                    // only when the binding reads this property, e.g. after the setter's change
                    // notification.
                    UploadButtonVisibility = Visibility.Collapsed;
                    DeleteLogoButtonVisibility = Visibility.Visible;
                    return ByteArrayToBitmapImage(Model.LogoImage);
                }
                else
                {
                    DeleteLogoButtonVisibility = Visibility.Collapsed;
                    UploadButtonVisibility = Visibility.Visible;
                    return Resources.logo_placeholder.ToBitmapImage();
                }
            }
            set
            {
                // Null clears the stored image, after which the getter returns the placeholder and
                // shows the upload button again.
                if (value != null)
                {
                    Model.LogoImage = BitmapImageToByteArray(value);
                }
                else
                {
                    Model.LogoImage = null;
                }

                // Only a change notification is raised here, with no validation; it makes the UI
                // read Logo again, which refreshes both button visibilities.
                RaisePropertyChanged();
            }
        }

        private Visibility _uploadButtonVisibility;

        public Visibility UploadButtonVisibility
        {
            get { return _uploadButtonVisibility; }
            set { SetProperty(ref _uploadButtonVisibility, value); }
        }

        private Visibility _deleteLogoButtonVisibility;
        public Visibility DeleteLogoButtonVisibility
        {
            get { return _deleteLogoButtonVisibility; }
            set { SetProperty(ref _deleteLogoButtonVisibility, value); }
        }

        private DelegateCommand _addAddress2Command;
        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public DelegateCommand AddAddress2Command => _addAddress2Command ?? (_addAddress2Command = new DelegateCommand(AddAddress2));

        public void AddAddress2()
        {
            // Going through the setter raises notification and validation; the 15-character text
            // fits within the 255 limit on Address2.
            Address2 = "Enter Address 2";
        }
    }
}
