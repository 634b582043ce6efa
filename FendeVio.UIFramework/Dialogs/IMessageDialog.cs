/*
 * Lets code show errors, messages and questions using WPF message-box types; only Show with
 * buttons returns the user's choice.
 */
using System;
using System.Windows;

namespace FendeVio.UIFramework.Dialogs
{
    /// <summary>Errors and messages shown to the user.</summary>
    public interface IMessageDialog
    {
        void ShowError(string title, Exception ex);
        void ShowError(string title, string errorMessage);
        void ShowMessage(string title, string message);
        MessageBoxResult Show(string message, string title, MessageBoxButton buttons);
        void Show(string message, string title);
    }
}
