/*
 * Shows an Exception bound as the DataContext. The constructor sets a placeholder exception, which
 * callers replace by assigning DataContext, and the button closes the window.
 */
using System;
using System.Windows;

namespace CalvaVex.MVVM.Dialogs
{
    /// <summary>
    /// Interaction logic for ExceptionWindow.xaml
    /// </summary>
    public partial class ExceptionWindow : Window
    {
        public ExceptionWindow()
        {
            InitializeComponent();
            DataContext = new Exception("Programmer error: No error data was passsed to the error dialog.");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
