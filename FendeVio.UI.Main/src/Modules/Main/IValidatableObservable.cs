using System.Collections.Generic;
using System.ComponentModel;
using FluentValidation.Results;

namespace FendeVio.Modules.Main;

/// <summary>
/// Adds Validation to the INotifyPropertyChanged interface
/// </summary>
public interface IValidatableObservable : INotifyDataErrorInfo
{
    /// <summary>
    /// Returns all validation errors
    /// </summary>
    /// <returns></returns>
    List<ValidationFailure> GetAllErrors();

    /// <summary>
    /// Refreshes the validation errors and raises the notify event.
    /// </summary>
    void ClearErrors();

    /// <summary>
    /// Executes those validation failure messages that match the property names and returns 
    /// true if valid or false if it has errors. Any error messages are returned from the
    /// GetErrors method. This method works with both single or multiple property notify events.
    /// </summary>
    /// <returns></returns>
    bool Validate();
}
