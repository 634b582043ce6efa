using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace FendeVio.UIFramework.Mvvm
{
    /// <summary>
    /// A view model that reports errors through INotifyDataErrorInfo. Each time a property raises
    /// PropertyChanged its data annotations ([Required], [Range], [MaxLength], ...) are checked and
    /// the property's errors replaced with the result. View models add their own rules with
    /// SetPropertyErrors and OnErrorsChanged.
    /// </summary>
    public class ValidatableViewModel : ViewModelBase, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

        public ValidatableViewModel()
        {
            PropertyChanged += (sender, e) => ValidateProperty(e.PropertyName);
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors => errors.Count > 0;

        /// <summary>
        /// The errors of one property; a null or empty name gives the errors of every property.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                return errors.Values.SelectMany(e => e).ToList();

            return errors.TryGetValue(propertyName, out var list) ? list : Enumerable.Empty<string>();
        }

        /// <summary>
        /// Replaces the errors of a property; an empty list clears them. Returns true when the errors
        /// changed, so the caller raises ErrorsChanged only then.
        /// </summary>
        protected bool SetPropertyErrors(string propertyName, List<string> propertyErrors)
        {
            errors.TryGetValue(propertyName, out var current);

            if (propertyErrors == null || propertyErrors.Count == 0)
            {
                if (current == null)
                    return false;
                errors.Remove(propertyName);
                return true;
            }

            if (current != null && current.SequenceEqual(propertyErrors))
                return false;

            errors[propertyName] = new List<string>(propertyErrors);
            return true;
        }

        protected void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            RaisePropertyChanged(nameof(HasErrors));
        }

        /// <summary>
        /// Checks the data annotations of every property (before a save), so HasErrors covers them all.
        /// </summary>
        public void ValidateAllProperties()
        {
            foreach (var property in GetType().GetProperties())
                ValidateProperty(property.Name);
        }

        /// <summary>
        /// Checks the data annotations of one property against its current value.
        /// </summary>
        private void ValidateProperty(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(HasErrors))
                return;

            var property = GetType().GetProperties().FirstOrDefault(p => p.Name == propertyName);
            if (property == null || !property.CanRead || property.GetIndexParameters().Length > 0)
                return;
            if (!property.GetCustomAttributes(typeof(ValidationAttribute), true).Any())
                return;

            var results = new List<ValidationResult>();
            var context = new ValidationContext(this) { MemberName = propertyName };
            Validator.TryValidateProperty(property.GetValue(this), context, results);

            if (SetPropertyErrors(propertyName, results.Select(r => r.ErrorMessage).ToList()))
                OnErrorsChanged(propertyName);
        }
    }
}
