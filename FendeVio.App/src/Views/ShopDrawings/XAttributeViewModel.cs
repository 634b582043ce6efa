/*
 * Edits one job attribute's name and value and reports name errors through INotifyDataErrorInfo,
 * which WPF bindings read to show validation messages. Errors are kept per property name in a
 * dictionary, and only Name is checked, each time it is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight;

namespace FendeVio.App.Views.ShopDrawings
{
    public class XAttributeViewModel : ViewModelBase, INotifyDataErrorInfo
    {
        private Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();
        private string _name;

        public XAttributeViewModel()
        {}

        public XAttributeViewModel(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                Set(ref _name, value);
                ValidateName();
            }
        }

        private void ValidateName()
        {
            // The name must have at least one character and no space or '!': "JOBNAME" passes,
            // while "JOB NAME", "" and null fail.
            if (Name != null && new Regex("^[^ !]+$").IsMatch(Name))
            {
                if (_errors.ContainsKey("Name"))
                {
                    _errors.Remove("Name");
                    // ErrorsChanged is raised here only when an existing error is cleared; a valid
                    // name with no prior error raises nothing.
                    ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs("Name"));
                }
                return;
            }

            if (_errors.ContainsKey("Name"))
            {
                _errors["Name"] = new List<string> {"Attribute Name cannot contain spaces or an exclamation mark."};
            }
            else
            {
                _errors.Add("Name", new List<string>() { "Attribute Name cannot contain spaces or an exclamation mark." });
            }
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs("Name"));
        }

        /// <summary>
        /// Value is never validated and raises no change notification.
        /// </summary>
        public string Value { get; set; }

        public bool HasErrors => _errors.Count > 0;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                // A null or empty property name returns every error of every property.
                return _errors.Values.SelectMany(errors => errors).ToList();
            }

            List<string> propertyErrors;
            if (_errors.TryGetValue(propertyName, out propertyErrors))
            {
                return propertyErrors;
            }
            return new List<string>();
        }
    }
}
