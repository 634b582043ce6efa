using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using FluentValidation.Results;
using Prism.Mvvm;

namespace FendeVio.Modules.Main;

/// <summary>
/// A BindableBase validated by FluentValidation: derived classes say how one property and the whole
/// object are validated; the failures are kept and reported through INotifyDataErrorInfo.
/// </summary>
public abstract class ValidatableObservable : BindableBase, IValidatableObservable
{
    private readonly List<ValidationFailure> _errors = new();

    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

    public bool HasErrors => _errors.Count > 0;

    public IEnumerable GetErrors(string? propertyName)
    {
        return string.IsNullOrEmpty(propertyName)
            ? _errors.Select(e => e.ErrorMessage).ToList()
            : _errors.Where(e => e.PropertyName == propertyName).Select(e => e.ErrorMessage).ToList();
    }

    public List<ValidationFailure> GetAllErrors() => _errors.ToList();

    public void ClearErrors()
    {
        var names = _errors.Select(e => e.PropertyName).Distinct().ToList();
        _errors.Clear();
        foreach (var name in names)
            RaiseErrorsChanged(name);
    }

    public bool Validate()
    {
        var result = ValidateObject();
        var names = _errors.Select(e => e.PropertyName)
            .Concat(result.Errors.Select(e => e.PropertyName))
            .Distinct()
            .ToList();
        _errors.Clear();
        _errors.AddRange(result.Errors);
        foreach (var name in names)
            RaiseErrorsChanged(name);
        return result.IsValid;
    }

    /// <summary>Validates one property of the model.</summary>
    protected abstract ValidationResult ValidateProperty(string propertyName);

    /// <summary>Validates the whole model.</summary>
    protected abstract ValidationResult ValidateObject();

    /// <summary>Replaces the property's failures with a fresh validation of it; true when it is valid.</summary>
    protected bool ValidatePropertyAndRaiseErrors(string propertyName)
    {
        var result = ValidateProperty(propertyName);
        _errors.RemoveAll(e => e.PropertyName == propertyName);
        _errors.AddRange(result.Errors.Where(e => e.PropertyName == propertyName));
        RaiseErrorsChanged(propertyName);
        return result.Errors.All(e => e.PropertyName != propertyName);
    }

    protected virtual void RaiseErrorsChanged(string propertyName)
    {
        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        RaisePropertyChanged(nameof(HasErrors));
    }

    /// <summary>
    /// While true (the default) a property set through SetProperty or SetModelProperty is validated
    /// at once; loaders turn it off while they fill the object and validate it whole afterwards.
    /// </summary>
    public bool ValidatePropertiesWhenSet { get; set; } = true;

    protected override bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
    {
        if (!base.SetProperty(ref storage, value, propertyName))
            return false;

        if (ValidatePropertiesWhenSet && propertyName != null)
            ValidatePropertyAndRaiseErrors(propertyName);
        return true;
    }

    /// <summary>
    /// Sets a property held by the wrapped model: nothing happens when the value is unchanged;
    /// otherwise the model is set, the change raised and the property validated.
    /// </summary>
    protected bool SetModelProperty<T>(Func<T> getter, Action<T> setter, T newPropertyValue,
        [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(getter(), newPropertyValue))
            return false;

        setter(newPropertyValue);
        RaisePropertyChanged(propertyName);
        if (ValidatePropertiesWhenSet && propertyName != null)
            ValidatePropertyAndRaiseErrors(propertyName);
        return true;
    }
}
