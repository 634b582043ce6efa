/*
 * Pairs a stored string with the text shown for it; the one-argument constructor uses the value as
 * its own display text.
 */
namespace FendeVio.Controls.Common
{
    public class ComboBoxStringItem
    {
        public ComboBoxStringItem(string value) : this(value, value)
        {
        }

        public ComboBoxStringItem(string value, string displayText)
        {
            Value = value;
            DisplayText = displayText;
        }

        public string DisplayText { get; set; }

        public string Value { get; set; }
    }
}
