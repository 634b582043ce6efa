using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Prism.Mvvm
{
    /// <summary>
    /// A BindableBase whose properties are checked against their data-annotation attributes: a
    /// property's errors are kept after each ValidateProperty and reported through INotifyDataErrorInfo.
    /// </summary>
    public abstract class ValidatableBindableBase : BindableBase, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, List<string>> _errors = new();

        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        public bool HasErrors => _errors.Count > 0;

        public IEnumerable GetErrors(string? propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                return _errors.Values.SelectMany(e => e).ToList();
            return _errors.TryGetValue(propertyName, out var errors) ? errors : Enumerable.Empty<string>();
        }

        /// <summary>Checks the value given to the calling property.</summary>
        protected bool ValidateProperty(object? value, [CallerMemberName] string? propertyName = null)
            => ValidatePropertyCore(propertyName!, value);

        /// <summary>
        /// Sets a property of a wrapped model through <paramref name="setter"/> when the value differs from
        /// what <paramref name="property"/> reads, then raises PropertyChanged and checks the new value.
        /// </summary>
        protected bool SetModelProperty<T>(Expression<Func<T>> property, Action<T> setter, T value,
            [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(property.Compile()(), value)) return false;
            setter(value);
            RaisePropertyChanged(propertyName);
            ValidatePropertyCore(propertyName!, value);
            return true;
        }

        protected bool ValidateProperty(string propertyName, string? value) => ValidatePropertyCore(propertyName, value);

        protected bool ValidateProperty(string propertyName, object? value) => ValidatePropertyCore(propertyName, value);

        private bool ValidatePropertyCore(string propertyName, object? value)
        {
            var results = new List<ValidationResult>();
            var context = new ValidationContext(this) { MemberName = propertyName };
            var valid = GetType().GetProperty(propertyName) == null
                || Validator.TryValidateProperty(value, context, results);

            if (valid)
            {
                if (_errors.Remove(propertyName))
                    RaiseErrorsChanged(propertyName);
            }
            else
            {
                _errors[propertyName] = results.Select(r => r.ErrorMessage ?? "").ToList();
                RaiseErrorsChanged(propertyName);
            }

            return valid;
        }

        /// <summary>Checks every public property that carries validation attributes; true when none has errors.</summary>
        public bool Validate()
        {
            foreach (var property in GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0
                         && p.IsDefined(typeof(ValidationAttribute), true)))
                ValidatePropertyCore(property.Name, property.GetValue(this));
            return !HasErrors;
        }

        public void ClearErrors()
        {
            var names = _errors.Keys.ToList();
            _errors.Clear();
            foreach (var name in names)
                RaiseErrorsChanged(name);
        }

        protected void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            RaisePropertyChanged(nameof(HasErrors));
        }
    }
}
