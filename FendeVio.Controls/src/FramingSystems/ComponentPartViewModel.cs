/*
 * Backs one editable row of a component's part list. The user types a single text such as
 * "ABC<2*3", which is split into a part number, a length adjustment and a quantity; changes to
 * those values rebuild the text in the form "ABC *3< 2". A flag set while the user's text is
 * parsed stops that rebuild from overwriting what they typed. Changing the part number clears the
 * "Part not found" error at once and later looks the part up through the owning
 * ComponentQuickViewModel, recording the error again if nothing matches. ToComponentPart turns a
 * resolved row into the entity that gets saved.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Linq;
using System.Windows.Threading;
using FendeVio.Entities;
using FendeVio.Utilities;

namespace FendeVio.Controls.FramingSystems
{
    /// <summary>
    /// Errors are published through INotifyDataErrorInfo. The only key used here is "InputText", so
    /// a bound text box shows part-lookup failures on the field the user typed into.
    /// </summary>
    public class ComponentPartViewModel : ViewModelBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// A key exists only while it has at least one message, because ClearErrors removes the
        /// whole entry instead of leaving an empty list. HasErrors relies on that.
        /// </summary>
        private readonly Dictionary<string, List<string>> _errorsByPropertyName = new Dictionary<string, List<string>>();
        /// <summary>
        /// Used by ValidatePartNumber so the part lookup runs later through the debouncer instead
        /// of inside the PartNumber setter.
        /// </summary>
        private DebounceDispatcher debouncer = new DebounceDispatcher();

        private string _partNumber;
        private Part _part;
        /// <summary>
        /// True only while the InputText setter is parsing. It makes RefreshInputText return early,
        /// so the PartNumber, Quantity and LengthAdjustment setters it triggers do not replace the
        /// user's partly typed text.
        /// </summary>
        private bool userIsModifyingInputText;
        private string _inputText;
        private bool _isNewItem;
        private int _index;
        private bool _isFocused;
        private double _lengthAdjustment;
        private int _quantity;
        private double? _spacing;
        private double? _distanceFromTheEnds;

        public ComponentPartViewModel(ComponentQuickViewModel owner)
        {
            ComponentOwner = owner;
        }


        /// <summary>
        /// Loads a saved row. _part and _partNumber are written as fields rather than through the
        /// PartNumber setter, so no validation or debounced lookup is started for a part that is
        /// already known. The other setters run normally, and the final RefreshInputText(false)
        /// builds the text from all the loaded values without raising another notification.
        /// </summary>
        public ComponentPartViewModel(ComponentQuickViewModel owner, ComponentPart cp, Part part) : this(owner)
        {
            _part = part;
            _partNumber = part.PartNumber;
            ComponentId = cp.ComponentId;
            LengthAdjustment = cp.LengthAdjustment;
            Quantity = cp.Quantity;
            Index = cp.Index;
            Spacing = cp.Spacing;
            DistanceFromTheEnds = cp.DistanceFromTheEnds;
            RefreshInputText(false);
        }


        /// <summary>
        /// The setter validates and rebuilds the text even when Set reports no change, because
        /// Set's result is ignored.
        /// </summary>
        public string PartNumber
        {
            get => _partNumber;
            set
            {
                Set(() => PartNumber, ref _partNumber, value);
                ValidatePartNumber();
                RefreshInputText(raisePropertyChanged: true);
            }
        }

        /// <summary>
        /// Derived from Part, so the Part setter also raises a change notification for this name.
        /// </summary>
        public string Description => Part?.Description;

        public Part Part
        {
            get => _part;
            set
            {
                // Reference comparison. Assigning the same Part instance raises no notifications.
                if (_part == value)
                    return;

                _part = value;
                RaisePropertyChanged("Part");
                RaisePropertyChanged("Description");
            }
        }

        public string InputText
        {
            get => _inputText;
            set
            {
                if (_inputText == value)
                    return;

                _inputText = value;
                RaisePropertyChanged("InputText");

                // The new text is stored and announced before parsing. If parsing throws (for
                // example, int.Parse on a quantity that is not a number), the typed text stays as
                // it is and the finally block still clears the flag before the exception
                // propagates.
                try
                {
                    userIsModifyingInputText = true;
                    SetPartNumberAndLengthFromString(value, -5);
                }
                finally
                {
                    userIsModifyingInputText = false;
                }

            }
        }


        public bool IsNewItem
        {
            get => _isNewItem;
            set => Set(() => IsNewItem, ref _isNewItem, value);
        }

        public int Index
        {
            get => _index;
            set => Set(() => Index, ref _index, value);
        }

        public bool IsFocused
        {
            get => _isFocused;
            set => Set(() => IsFocused, ref _isFocused, value);
        }

        public double LengthAdjustment
        {
            get => _lengthAdjustment;
            set
            {
                // An unrounded value is never stored. The setter calls itself with the rounded
                // value, and that inner call does the Set and the text refresh.
                var v = MathEx.RoundToPrecision(value, -5);

                if (value != v) {
                    LengthAdjustment = v;
                    return;
                }

                Set(() => LengthAdjustment, ref _lengthAdjustment, value);
                RefreshInputText(raisePropertyChanged: true);
            }
        }

        public int Quantity
        {
            get => _quantity;
            set
            {
                // Every quantity change, including one made by the parser, goes through
                // RefreshInputText. The text changes only when the flag is clear.
                Set(() => Quantity, ref _quantity, value);
                RefreshInputText(raisePropertyChanged: true);
            }
        }

        public double? Spacing
        {
            get => _spacing;
            set
            {
                Set(() => Spacing, ref _spacing, value);
                // IsSpaced is computed from Spacing and has no field of its own, so bindings to it
                // are refreshed from here.
                RaisePropertyChanged("IsSpaced");    
            }
        }

        public double? DistanceFromTheEnds
        {
            get => _distanceFromTheEnds;
            set
            {
                Set(() => DistanceFromTheEnds, ref _distanceFromTheEnds, value);
            }
        }

        public bool IsSpaced
        {
            get => Spacing != null;
            set
            {
                if (IsSpaced == value)
                    return;

                // Turning spacing on gives both values fixed defaults. Turning it off nulls both,
                // and that null Spacing is what makes IsSpaced false.
                if (value) {
                    Spacing = 12;
                    DistanceFromTheEnds = 0;
                } else {
                    Spacing = null;
                    DistanceFromTheEnds = null;
                }
            }
        }

        public int ComponentId { get; set; }

        public int SystemId { get; set; }

        // Reference back to the component this part belongs to.
        public ComponentQuickViewModel ComponentOwner { get; internal set; }

        /// <summary>
        /// Accepted forms are "PN", "PN*qty", "PN&lt;len", "PN&gt;len", and combinations of a
        /// length and a quantity in either order. "&lt;" makes the adjustment negative and "&gt;"
        /// makes it positive. Blank input resets the row to quantity 1, no adjustment and no part
        /// number.
        /// </summary>
        public void SetPartNumberAndLengthFromString(string input, int precision)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                Quantity = 1;
                LengthAdjustment = 0;
                PartNumber = null;
                return;
            }

            // A trailing marker with nothing after it is dropped, so a half-typed "ABC*" is read
            // as "ABC" and is not passed to int.Parse as an empty string.
            switch (input[input.Length - 1])
            {
                case '*':
                case '<':
                case '>':
                    input = input.Substring(0, input.Length - 1);
                    break;
            }

            // The combined forms are tested first. Otherwise the single-marker branches below
            // would pick up text that also contains the other marker.
            if (input.Contains("<") && input.Contains("*"))
            {
                int indexOfLessThan = input.IndexOf('<');
                int indexOfAsterisk = input.IndexOf('*');
                var isPositiveAdjustment = false;

                ParsePartNumberAndAdjustmentAndQuantity(input, indexOfAsterisk, indexOfLessThan, isPositiveAdjustment, precision);
            }
            else if (input.Contains(">") && input.Contains("*"))
            {
                int indexOfGreaterThan = input.IndexOf('>');
                int indexOfAsterisk = input.IndexOf('*');
                var isPositiveAdjustment = true;

                ParsePartNumberAndAdjustmentAndQuantity(input, indexOfAsterisk, indexOfGreaterThan, isPositiveAdjustment, precision);
            }
            else if (input.Contains("<"))
            {
                var indexOfLessThan = input.IndexOf('<');
                var part = input.Substring(0, indexOfLessThan).Trim();
                var adj = input.Substring(indexOfLessThan + 1);
                // The measurement text is parsed by MeasurementParser, rounded, then negated. For
                // example, "ABC<2" gives PartNumber "ABC", LengthAdjustment -2 and Quantity 1.
                var ladj = MathEx.RoundToPrecision(MeasurementParser.ParseMeasurement(adj), precision) * -1;

                PartNumber = part;
                LengthAdjustment = ladj;
                Quantity = 1;
            }
            else if (input.Contains(">"))
            {
                var indexOfGreaterThan = input.IndexOf('>');
                var part = input.Substring(0, indexOfGreaterThan).Trim();
                var adj = input.Substring(indexOfGreaterThan + 1);
                var ladj = MathEx.RoundToPrecision(MeasurementParser.ParseMeasurement(adj), precision);

                PartNumber = part;
                LengthAdjustment = ladj;
                Quantity = 1;
            }
            else if (input.Contains("*"))
            {
                var indexOfAsterisk = input.IndexOf('*');
                var part = input.Substring(0, indexOfAsterisk).Trim();
                var qty = input.Substring(indexOfAsterisk + 1);

                PartNumber = part;
                // Only the text after "*" is parsed, so "ABC*4" gives quantity 4 and resets the
                // length adjustment to 0.
                Quantity = int.Parse(qty);
                LengthAdjustment = 0;
            }
            else
            {
                PartNumber = input.Trim();
                Quantity = 1;
                LengthAdjustment = 0;
            }
        }

        /// <summary>
        /// Called once focus leaves the row, after the owner has done its own lookup. Any earlier
        /// error is cleared first, so the row ends with at most the single "Part not found"
        /// message.
        /// </summary>
        internal void SetPart(Part part)
        {
            ClearErrors("InputText"); // we reset this, assume any error will be after we handle part being null
            Part = part;

            if (Part == null) {
                AddError("InputText", "Part not found");
            }
        }

        /// <summary>
        /// Requires a resolved Part. The length adjustment is narrowed to float for the entity, and
        /// SystemId is copied from the row, so callers that save the result set it themselves.
        /// </summary>
        internal ComponentPart ToComponentPart()
        {
            if (Part == null) {
                throw new System.InvalidOperationException(
                    "Cannot call ToComponentPart() when the Part is not set. Ensure the part is set first.");
            }

            var cp = new ComponentPart {
                SystemId = SystemId,
                ComponentId = ComponentId,
                Index = Index,
                PartId = Part.PartID,
                LengthAdjustment = (float)LengthAdjustment,
                Quantity = Quantity,
                Spacing = Spacing,
                DistanceFromTheEnds = DistanceFromTheEnds,
            };

            return cp;
        }

        /// <summary>
        /// Splits a text that holds both a length marker and "*", at whichever marker comes first.
        /// </summary>
        private void ParsePartNumberAndAdjustmentAndQuantity(string input, int indexOfAsterisk, int indexOfGreaterOrLessThan, bool isPositiveAdjustment, int precision)
        {
            var positiveOrNegativeAdjustment = isPositiveAdjustment ? 1 : -1;

            // Length first. In "ABC<2*3", "<" is at 3 and "*" is at 5, so the part number is
            // "ABC", the length text is "2" (made -2) and the quantity text is "3".
            if (indexOfGreaterOrLessThan < indexOfAsterisk) {
                PartNumber = input.Substring(0, indexOfGreaterOrLessThan).Trim();

                var l = input.Substring(indexOfGreaterOrLessThan + 1, indexOfAsterisk - (indexOfGreaterOrLessThan + 1));
                LengthAdjustment = MathEx.RoundToPrecision(MeasurementParser.ParseMeasurement(l), precision) * positiveOrNegativeAdjustment;

                var sq = input.Substring(indexOfAsterisk + 1);
                Quantity = int.Parse(sq);
            } else {
                // Quantity first. In "ABC*3>2", the part number is "ABC", the quantity text is "3"
                // and the length text is "2" (kept as +2).
                PartNumber = input.Substring(0, indexOfAsterisk).Trim();

                var sq = input.Substring(indexOfAsterisk + 1, indexOfGreaterOrLessThan - (indexOfAsterisk + 1));
                Quantity = int.Parse(sq);

                var l = input.Substring(indexOfGreaterOrLessThan + 1);
                LengthAdjustment = MathEx.RoundToPrecision(MeasurementParser.ParseMeasurement(l), precision) * positiveOrNegativeAdjustment;
            }
        }

        /// <summary>
        /// Rebuilds the text in the same grammar the parser reads. PartNumber "ABC", Quantity 3 and
        /// LengthAdjustment -2 give "ABC *3&lt; 2", which parses back to the same values.
        /// </summary>
        public void RefreshInputText(bool raisePropertyChanged)
        {
            if (userIsModifyingInputText)
                return;     // We should not override the user's input.

            string ladj;
            if (LengthAdjustment > 0.0)
                ladj = $"> {LengthAdjustment}";
            else if (LengthAdjustment < 0.0)
                ladj = $"< {LengthAdjustment * -1}";
            else
                ladj = string.Empty;

            // A quantity of 1 or less is left out of the text, so it reads back as the parser's
            // default of 1.
            string qty = Quantity > 1 ? $" *{Quantity}" : string.Empty;
            var newInputText = PartNumber + qty + ladj;

            // Writes the field directly to avoid the InputText setter, which would parse the text
            // again. Callers choose whether bindings are told about the change.
            if (newInputText != _inputText) {
                _inputText = newInputText;
                if (raisePropertyChanged)
                    RaisePropertyChanged("InputText");
            }
        }


        #region INotifyDataErrorInfo implementation

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// True as soon as any property has an entry, because empty lists are never kept.
        /// </summary>
        public bool HasErrors => _errorsByPropertyName.Any();

        public ComponentQuickViewModel Owner { get; private set; }

        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null)
                return null;

            if (!_errorsByPropertyName.ContainsKey(propertyName))
                return null;

            // Returns the stored list itself, not a copy. A name with no errors gives null rather
            // than an empty sequence.
            return _errorsByPropertyName[propertyName];
        }

        private void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        #endregion  // INotifyDataErrorInfo implementation

        // Due to way the textbox is databound, this view model is created
        // BEFORE the user input is complete, such that we cannot run this
        // validation when the InputText changes.
        private void ValidatePartNumber()
        {
            var realPartNumber = PartNumber?.Trim();  // we store this value in case PartNumber is null, also trim whitespace

            // The old error is removed at once, so the field stops showing it while the user is
            // still typing.
            ClearErrors("InputText");

            // The lookup is handed to the debouncer with a 500 interval and ApplicationIdle
            // dispatcher priority. It uses realPartNumber, the value captured when this call was
            // made.
            debouncer.Debounce(500, _ =>
                                    {
                                        if (realPartNumber == null) {
                                            Part = null;
                                            return;
                                        }

                                        // No lookup is repeated when the resolved part already has
                                        // this number.
                                        if (Part?.PartNumber == realPartNumber)
                                            return;

                                        // The owner delegates to its configurator. A miss leaves
                                        // Part null and sets the error on InputText.
                                        Part = ComponentOwner.FindPart(realPartNumber);

                                        if (Part == null) {
                                            AddError("InputText", "Part not found");
                                        }
                                    }, null, DispatcherPriority.ApplicationIdle);
        }

        private void AddError(string propertyName, string error)
        {
            List<string> errors;
            if (!_errorsByPropertyName.ContainsKey(propertyName)) {
                errors = new List<string>();
                _errorsByPropertyName[propertyName] = errors;
            } else {
                errors = _errorsByPropertyName[propertyName];
            }

            // A message already present for the property is not added again, and no ErrorsChanged
            // event is raised for it.
            if (!errors.Contains(error)) {
                _errorsByPropertyName[propertyName].Add(error);
                OnErrorsChanged(propertyName);
            }
        }

        /// <summary>
        /// ErrorsChanged is raised only when an entry actually existed and was removed.
        /// </summary>
        private void ClearErrors(string propertyName)
        {
            if (_errorsByPropertyName.ContainsKey(propertyName)) {
                _errorsByPropertyName.Remove(propertyName);
                OnErrorsChanged(propertyName);
            }
        }

    }
}
