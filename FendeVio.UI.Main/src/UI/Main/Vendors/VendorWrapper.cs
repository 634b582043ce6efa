using FendeVio.Data;
using FendeVio.Models;
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using Prism;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows.Media.Imaging;

namespace FendeVio.UI.Main.Vendors;
/// <summary>
/// Exposes a Vendor model to the UI, writing every edit straight to Model, raising change
/// notification and then validating the new value.
/// </summary>
public class VendorWrapper : ValidatableBindableBase
{
    private Visibility _uploadButtonVisibility;
    private Visibility _deleteLogoButtonVisibility;
    private DelegateCommand? _addAddress2Command;

    #region Fields, Properties, Constructors
    public Vendor Model { get; set; }
    public VendorWrapper()
    {
        // The parameterless constructor gives a new, empty vendor so the form always has a model
        // to bind to.
        Model = new Vendor(null, null);
    }

    public VendorWrapper(Vendor vendor)
    {
        // A null vendor is rejected here so the property getters can read Model without null
        // checks.
        Model = vendor ?? throw new ArgumentNullException();
    }
    #endregion

    #region PROPERTIES

    /// <summary>
    /// Represents the unique identifier for a vendor. This property is read-only as the identifier is not meant to change.
    /// </summary>
    public string Id => Model.Id;

    /// <summary>
    /// Gets or sets the name of the vendor. This property is required and cannot be empty.
    /// </summary>
    [Required(AllowEmptyStrings = false)]
    public string? Name
    {
        get => Model.Name;
        // Every setter follows the same order: store on the model, notify, then validate, so the
        // bound value updates even when it fails validation.
        set
        {
            Model.Name = value;
            RaisePropertyChanged(nameof(Name));
            ValidateProperty(nameof(Name), value);
        }
    }

    /// <summary>
    /// Gets or sets the revision information for the vendor.
    /// </summary>
    public string? Revision
    {
        get => Model.Revision;
        set
        {
            Model.Revision = value;
            RaisePropertyChanged(nameof(Revision));
            ValidateProperty(nameof(Revision), value);
        }
    }

    /// <summary>
    /// Gets or sets the contact person associated with the vendor. This field has a maximum length constraint.
    /// </summary>
    [MaxLength(255)]
    public string? Contact
    {
        get => Model.Contact;
        set
        {
            Model.Contact = value;
            RaisePropertyChanged(nameof(Contact));
            ValidateProperty(nameof(Contact), value);
        }
    }

    /// <summary>
    /// Gets or sets the primary phone number for the vendor. This field has a maximum length constraint.
    /// </summary>
    [MaxLength(30)]
    public string? Phone
    {
        get => Model.Phone;
        set
        {
            Model.Phone = value;
            RaisePropertyChanged(nameof(Phone));
            ValidateProperty(nameof(Phone), value);
        }
    }

    /// <summary>
    /// Gets or sets the fax number for the vendor. This field has a maximum length constraint.
    /// </summary>
    [MaxLength(30)]
    public string? Fax
    {
        get => Model.Fax;
        set
        {
            Model.Fax = value;
            RaisePropertyChanged(nameof(Fax));
            ValidateProperty(nameof(Fax), value);
        }
    }

    /// <summary>
    /// Gets or sets the primary address (line 1) for the vendor.
    /// </summary>
    [MaxLength(255)]
    public string? Address1
    {
        get => Model.Address1;
        set
        {
            Model.Address1 = value;
            RaisePropertyChanged(nameof(Address1));
            ValidateProperty(nameof(Address1), value);
        }
    }

    /// <summary>
    /// Gets or sets the secondary address (line 2) for the vendor.
    /// </summary>
    [MaxLength(255)]
    public string? Address2
    {
        get => Model.Address2;
        set
        {
            Model.Address2 = value;
            RaisePropertyChanged(nameof(Address2));
            ValidateProperty(nameof(Address2), value);
        }
    }

    /// <summary>
    /// Gets or sets the email address for the vendor. Validates the email format.
    /// </summary>
    [EmailAddress]
    public string? Email
    {
        get => Model.Email;
        set
        {
            Model.Email = value;
            RaisePropertyChanged(nameof(Email));
            ValidateProperty(nameof(Email), value);
        }
    }

    /// <summary>
    /// Gets or sets the website URL for the vendor.
    /// </summary>
    [MaxLength(2083)]
    public string? Website
    {
        get => Model.Website;
        set
        {
            Model.Website = value;
            RaisePropertyChanged(nameof(Website));
            ValidateProperty(nameof(Website), value);
        }
    }

    /// <summary>
    /// Gets or sets the currency code used by the vendor.
    /// </summary>
    public string? Currency
    {
        get => Model.CurrencyCode;
        set
        {
            Model.CurrencyCode = value;
            RaisePropertyChanged(nameof(Currency));
            ValidateProperty(nameof(Currency), value);
        }
    }

    /// <summary>
    /// Gets or sets the style of the part suffix.
    /// </summary>
    public PartSuffixStyle PartSuffixStyle
    {
        get => Model.PartSuffixStyle;
        set
        {
            Model.PartSuffixStyle = value;
            RaisePropertyChanged(nameof(PartSuffixStyle));
            ValidateProperty(nameof(PartSuffixStyle), value);
        }
    }

    /// <summary>
    /// Indicates whether the vendor has alternate part numbers.
    /// </summary>
    public bool HasAlternatePartNumbers
    {
        get => Model.HasAlternatePartNumbers;
        set
        {
            Model.HasAlternatePartNumbers = value;
            RaisePropertyChanged(nameof(HasAlternatePartNumbers));
            ValidateProperty(nameof(HasAlternatePartNumbers), value);
        }
    }

    /// <summary>
    /// Gets or sets whether the vendor uses the metric system.
    /// </summary>
    public bool IsMetric
    {
        get => Model.IsMetric;
        set
        {
            Model.IsMetric = value;
            RaisePropertyChanged(nameof(IsMetric));
            ValidateProperty(nameof(IsMetric), value);
        }
    }

    /// <summary>
    /// Gets or sets the logo image for the vendor.
    /// </summary>
    public BitmapImage? Logo
    {
        // The getter also sets the button visibilities: a non-empty logo shows Delete and hides
        // Upload, while a null or empty array shows the placeholder image and Upload instead.
        get
        {
            if (Model?.LogoImage != null)
            {
                // An empty byte array counts as no logo, so the bundled placeholder image is
                // returned.
                if (Model?.LogoImage.Length != 0)
                {
                    UploadButtonVisibility = Visibility.Collapsed;
                    DeleteLogoButtonVisibility = Visibility.Visible;
                    return Helpers.ByteArrayToBitmapImage(Model.LogoImage);
                }
            }
            DeleteLogoButtonVisibility = Visibility.Collapsed;
            UploadButtonVisibility = Visibility.Visible;
            return Helpers.ToBitmapImage(FendeVio.Modules.Main.Properties.Resources.logo_placeholder);
        }
        set
        {
            // Setting null clears the stored bytes, and the next read falls back to the
            // placeholder.
            if (value != null)
            {
                Model!.LogoImage = Helpers.BitmapImageToByteArray(value);
            }
            else
            {
                Model!.LogoImage = null;
            }
            RaisePropertyChanged(nameof(Logo));
        }
    }

    /// <summary>
    /// Gets or sets the visibility state for the upload button.
    /// </summary>
    public Visibility UploadButtonVisibility
    {
        get => _uploadButtonVisibility;
        set => SetProperty(ref _uploadButtonVisibility, value);
    }

    /// <summary>
    /// Gets or sets the visibility state for the logo deletion button.
    /// </summary>
    public Visibility DeleteLogoButtonVisibility
    {
        get => _deleteLogoButtonVisibility;
        set => SetProperty(ref _deleteLogoButtonVisibility, value);
    }

    /// <summary>
    /// Gets a command that adds a second address to the vendor.
    /// </summary>
    public DelegateCommand AddAddress2Command =>
        _addAddress2Command ?? (_addAddress2Command = new DelegateCommand(AddAddress2));

    /// <summary>
    /// Adds a second address for the vendor.
    /// </summary>
    public void AddAddress2()
    {
        // Seeds a prompt text so the second address line has a value; this goes through the
        // setter, so it is validated against the 255-character limit.
        Address2 = "Enter Address 2";
    }
    #endregion
}
