using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FluentValidation;
using FluentValidation.Results;
using Prism.Mvvm;

namespace FendeVio.Modules.Main
{
    /// <summary>
    /// A BindableBase checked by a FluentValidation validator: each property is checked as it changes,
    /// the whole object by Validate(), and the errors are reported through INotifyDataErrorInfo.
    /// </summary>
    public abstract class ValidatableViewModel : BindableBase, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, List<string>> _errors = new();

        protected ValidatableViewModel()
        {
            PropertyChanged += (_, e) =>
            {
                if (Validator != null && !string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != nameof(HasErrors))
                    ApplyErrors(Validate(e.PropertyName), e.PropertyName);
            };
        }

        protected IValidator Validator { get; set; }

        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        public bool HasErrors => _errors.Count > 0;

        public IEnumerable GetErrors(string? propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                return _errors.Values.SelectMany(e => e).ToList();
            return _errors.TryGetValue(propertyName, out var errors) ? errors : Enumerable.Empty<string>();
        }

        /// <summary>Checks the whole object and shows every property's errors; true when there are none.</summary>
        public bool Validate()
        {
            var result = Validate(null);
            foreach (var name in _errors.Keys.Union(result.Errors.Select(e => e.PropertyName)).ToList())
                ApplyErrors(result, name);
            return result.IsValid;
        }

        /// <summary>Runs the validator, on one property when a name is given, else on the whole object.</summary>
        protected virtual ValidationResult Validate(string? propertyName)
            => Validator.Validate(new ValidationContext<object>(this));

        private void ApplyErrors(ValidationResult result, string propertyName)
        {
            var messages = result.Errors.Where(e => e.PropertyName == propertyName).Select(e => e.ErrorMessage).ToList();
            var had = _errors.ContainsKey(propertyName);
            if (messages.Count == 0)
            {
                if (!_errors.Remove(propertyName)) return;
            }
            else
            {
                _errors[propertyName] = messages;
            }
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            if (had != (messages.Count > 0))
                RaisePropertyChanged(nameof(HasErrors));
        }
    }
}
