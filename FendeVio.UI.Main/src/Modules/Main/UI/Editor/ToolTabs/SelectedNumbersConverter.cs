/*
 * Turns a collection of numbers into comma-joined text for display, and parses such text back into
 * a list of ints. Convert calls ToString on each item, so {1,2,5} shows as "1,2,5". A null,
 * non-enumerable or empty value shows as "All". ConvertBack returns null for blank text and
 * otherwise calls int.Parse on each comma-separated piece, so any non-numeric or empty piece, as
 * in "1,,2", throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs {
    public class SelectedNumbersConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var selectedText = new StringBuilder();

            System.Collections.IEnumerable numbers = value as System.Collections.IEnumerable;
            List<string> numberStrings = new List<string>();

            if (numbers != null) {
                foreach(var number in numbers) {
                    numberStrings.Add(number.ToString());
                }

            }

            if(numberStrings == null || numberStrings.Count() == 0) {
                return "All";
            }

            foreach (var selectedNumber in numberStrings) { 
                selectedText.Append(selectedNumber);
                selectedText.Append(",");
            }

            // Drops the comma after the last number; at least one number was appended to reach
            // this point.
            selectedText.Remove(selectedText.Length - 1, 1);

            return selectedText.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            string selectedList = (string)value;
            if (string.IsNullOrWhiteSpace(selectedList)) {
                return null;
            }

            var selectedItems = selectedList.Split(',');
            var selectedNumbers = selectedItems.Select(n => int.Parse(n)).ToList();
            return selectedNumbers;
        }
    }
}
