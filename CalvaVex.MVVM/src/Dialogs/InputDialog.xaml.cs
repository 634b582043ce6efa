/*
 * Builds an input form at run time. Each entry in fields gets a row, with its key as a label in
 * column 0 and a text box pre-filled with its value in column 1. An optional red error row spans
 * both columns below the fields. Confirm collects every text box into Results keyed by field name,
 * and Cancel sets Results to null; both close the host window. Callers read Results after the
 * window closes, and it is also null if the window was closed some other way.
 */
using CalvaVex.MVVM.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CalvaVex.MVVM.Dialogs
{
    /// <summary>
    /// Interaction logic for InputDialog.xaml
    /// </summary>
    public partial class InputDialog : UserControl
    {
        public Dictionary<string, string> Results { get; set; }
        public Window Window { get; set; }

        public InputDialog(Dictionary<string, string> fields, string buttonText, Window window, string validationErrorMessage)
        {
            InitializeComponent();
            Window = window;
            // The window is used immediately, so a null window throws here.
            Window.Closing += new CancelEventHandler(Window_Closing);

            var row = 0;

            // Rows follow the dictionary's enumeration order, and row counts the grid rows added
            // so far.
            foreach (var field in fields)
            {
                //
                //  Setup the layout of the grid...
                //
                RowDefinition rowDefinition = new RowDefinition();
                // Auto height sizes each row to its content; the numeric value is ignored in Auto
                // mode.
                rowDefinition.Height = new GridLength(0, GridUnitType.Auto);
                DynamicGrid.RowDefinitions.Add(rowDefinition);

                // Create data input label ...
                Label prompt = new Label();
                prompt.Content = field.Key;
                prompt.FontSize = 12d;

                DynamicGrid.Children.Add(prompt);

                Grid.SetRow(prompt, row);
                Grid.SetColumn(prompt, 0);

                // Create data input field ...
                TextBox input = new TextBox();
                input.Text = field.Value;
                input.Padding = new System.Windows.Thickness(6, 7, 0, 7);
                input.Margin = new Thickness(0, 5, 0, 5);
                input.FontSize = 14d;
                input.KeyDown += new KeyEventHandler(TextBox_KeyDownOrUp);
                input.KeyUp += new KeyEventHandler(TextBox_KeyDownOrUp);
                input.Uid = field.Key; // IMPORTANT: Make the name of the parameter stored in .Uid!

                DynamicGrid.Children.Add(input);

                Grid.SetRow(input, row);
                Grid.SetColumn(input, 1);

                row++;
            }
            // The error row is placed after all fields; passing null omits it.
            if (validationErrorMessage != null)
            {
                RowDefinition rowDefinition = new RowDefinition();
                rowDefinition.Height = new GridLength(0, GridUnitType.Auto);
                DynamicGrid.RowDefinitions.Add(rowDefinition);
                var errorBlockBorderStyle = new Border();
                errorBlockBorderStyle.BorderBrush = Brushes.Red;
                errorBlockBorderStyle.Padding = new Thickness(5, 5, 5, 5);
                errorBlockBorderStyle.Margin = new Thickness(5, 5, 5, 5);
                errorBlockBorderStyle.BorderThickness = new Thickness(1, 1, 1, 1);
                errorBlockBorderStyle.VerticalAlignment = VerticalAlignment.Center;
                errorBlockBorderStyle.HorizontalAlignment = HorizontalAlignment.Center;
                var validationErrorText = new TextBlock();
                validationErrorText.Text = validationErrorMessage;
                validationErrorText.FontSize = 12d;
                validationErrorText.Foreground = Brushes.Red;
                validationErrorText.Padding = new Thickness(10, 5, 10, 5);
                validationErrorText.HorizontalAlignment = HorizontalAlignment.Center;

                errorBlockBorderStyle.Child = validationErrorText;

                DynamicGrid.Children.Add(errorBlockBorderStyle);

                Grid.SetRow(errorBlockBorderStyle, row);
                Grid.SetColumn(errorBlockBorderStyle, 0);
                Grid.SetColumnSpan(errorBlockBorderStyle, 2);

                row++;
            }
        }

        void Window_Closing(object sender, CancelEventArgs e)
        {
            
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            Results = new Dictionary<string, string>();
            // Only TextBox children are collected, so the labels and the error border are skipped.
            // Each entry holds the text as edited, not the value that was passed in.
            foreach (var child in DynamicGrid.Children)
            {
                if (child is TextBox inputField)
                {
                    Results.Add(inputField.Uid, inputField.Text);
                }
            }
            Window.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // null tells the caller the dialog was cancelled, which is distinct from an empty
            // dictionary.
            Results = null;
            Window.Close();
        }

        private void TextBox_KeyDownOrUp(object sender, KeyEventArgs e)
        {
        }
    }
}
