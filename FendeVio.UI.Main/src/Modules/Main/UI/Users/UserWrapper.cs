/*
 * Wraps a User model for data binding and validation. Each property reads and writes straight
 * through to the model, raises change notification, and then validates the new value against the
 * data-annotation attributes placed on it.
 */
using System.ComponentModel.DataAnnotations;
using Prism.Mvvm;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Users
{
    public class UserWrapper : ValidatableBindableBase
    {
        /// <summary>
        /// Starts from a new, empty User, so the wrapper always has a model to write into.
        /// </summary>
        public UserWrapper()
        {
            Model = new User();
        }

        public UserWrapper(User user)
        {
            // Null is rejected here, so every getter and setter can use Model without a null
            // check.
            Model = user ?? throw new System.ArgumentNullException(nameof(user));
        }

        /// <summary>
        /// Get-only, so it is the same instance for the whole life of the wrapper, and every edit
        /// lands in it at once.
        /// </summary>
        public User Model { get; }

        public string Id
        {
            get => Model.Id;
            set
            {
                Model.Id = value;
                // The model is updated before validation runs, so an invalid value is still stored
                // in Model. This setter and the ones below follow the same order.
                RaisePropertyChanged();
                ValidateProperty(nameof(Id), value);
            }
        }

        /// <summary>
        /// Required, and between 2 and 50 characters long.
        /// </summary>
        [Required]
        [StringLength(50, MinimumLength = 2)]
        public string FirstName
        {
            get => Model.FirstName;
            set
            {
                Model.FirstName = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(FirstName), value);
            }
        }

        [Required]
        [StringLength(50)]
        public string LastName
        {
            get => Model.LastName;
            set
            {
                Model.LastName = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(LastName), value);
            }
        }

        /// <summary>
        /// Required, and must pass the EmailAddress format check.
        /// </summary>
        [Required]
        [EmailAddress]
        public string Email
        {
            get => Model.Email;
            set
            {
                Model.Email = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(Email), value);
            }
        }

        [Required]
        [StringLength(50)]
        public string JobTitle
        {
            get => Model.JobTitle;
            set
            {
                Model.JobTitle = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(JobTitle), value);
            }
        }

        [Required]
        [StringLength(20)]
        public string PhoneNumber
        {
            get => Model.PhoneNumber;
            set
            {
                Model.PhoneNumber = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(PhoneNumber), value);
            }
        }

        /// <summary>
        /// Optional: it has only a 20-character limit, and StringLength treats null as valid.
        /// </summary>
        [StringLength(20)]
        public string FaxNumber
        {
            get => Model.FaxNumber;
            set
            {
                Model.FaxNumber = value;
                RaisePropertyChanged();
                ValidateProperty(nameof(FaxNumber), value);
            }
        }
    }
}
