/*
 * Checks a panel selection string such as "1,3-5" as a WPF binding validation rule. Validate
 * splits the text on commas and spaces, then parses each token either as a single panel number or
 * as a "from-to" range. It returns the first failure it meets as an invalid result with a message.
 * Null, blank or whitespace-only text counts as valid. Any exception while parsing, from an empty
 * or non-numeric part or an int overflow, reaches the catch and yields the general format message.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs {
    public class PanelSelectionValidation : ValidationRule {

        const string WrongInputTypeMessage = "Input must be of type 'string'.";
        const string GeneralFormatExceptionMessage = "Invalid format. Must be comma separated panel numbers or ranges like '1,3-5'";
        const string InvalidPanelRangeMessageFormat = "Panel range '{0}' is invalid.";
        const string PanelNumberTooBigMessageFormat = "{0} is too big. Numbers must be less than 100.";

        const int MAX_PANEL_NUMBER = 100;
        const int MIN_PANEL_NUMBER = 0;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            if (value == null) {
                return new ValidationResult(true, null);
            }

            string s = value as string;

            if (s == null) { //shouldnt be possible/
                return new ValidationResult(false, WrongInputTypeMessage);
            }

            if (string.IsNullOrWhiteSpace(s)) {
                return new ValidationResult(true, null);
            }

            try {

                // RemoveEmptyEntries lets "1,,3" or "1, 3" pass. "1 - 3" becomes the tokens "1",
                // "-" and "3", and the lone "-" splits into two empty parts that int.Parse
                // rejects.
                string[] panelNumbers = s.Split(new char[]{ ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var panelNumber in panelNumbers) {

                    if (panelNumber.Contains("-")) {
                        var range = panelNumber.Split('-');

                        // A token like "1-2-3" splits into three parts and fails here with the
                        // range message. A leading minus, as in "-3", gives an empty first part
                        // and fails later in int.Parse.
                        if(range.Length != 2) {
                            return new ValidationResult(false, string.Format(PanelSelectionValidation.InvalidPanelRangeMessageFormat, panelNumber));
                        }

                        int from = int.Parse(range[0], System.Globalization.NumberStyles.Integer);
                        int to = int.Parse(range[1], System.Globalization.NumberStyles.Integer);

                        if(from > to) {
                            return new ValidationResult(false, string.Format(PanelSelectionValidation.InvalidPanelRangeMessageFormat, panelNumber));
                        }

                        // Both ends are compared with MAX_PANEL_NUMBER, so 100 itself passes while
                        // "98-101" fails and names 101.
                        if (from > PanelSelectionValidation.MAX_PANEL_NUMBER) {
                            return new ValidationResult(false, string.Format(PanelSelectionValidation.PanelNumberTooBigMessageFormat, from));
                        }

                        if (to > PanelSelectionValidation.MAX_PANEL_NUMBER) {
                            return new ValidationResult(false, string.Format(PanelSelectionValidation.PanelNumberTooBigMessageFormat, to));
                        }

                    } else {
                        int panelNum = int.Parse(panelNumber, System.Globalization.NumberStyles.Integer);

                        if(panelNum > PanelSelectionValidation.MAX_PANEL_NUMBER) {
                            return new ValidationResult(false, string.Format(PanelSelectionValidation.PanelNumberTooBigMessageFormat, panelNumber));
                        }
                    }
                }

                return new ValidationResult(true, null);
            } catch {
                return new ValidationResult(false, GeneralFormatExceptionMessage);
            }
        }
    }
}
