using System;
using System.Collections.Generic;

namespace CalvaVex.MVVM.Dialogs
{
    /// <summary>
    /// The message boxes and small input dialogs view models show, behind an interface so they can
    /// be given another implementation.
    /// </summary>
    public interface IMessageDialog
    {
        /// <summary>An information message with an OK button.</summary>
        void ShowMessage(string message, string title = "");

        /// <summary>An information message, or a warning when <paramref name="isWarning"/> is set, with an OK button.</summary>
        void ShowMessage(string message, string title, bool isWarning) => ShowMessage(message, title);

        /// <summary>An error message with an OK button; the title comes first.</summary>
        void ShowError(string title, string message);

        /// <summary>An error message for an exception; the title comes first.</summary>
        void ShowError(string title, Exception exception);

        /// <summary>The exception's details in the error window.</summary>
        void ShowException(Exception exception);

        /// <summary>A Yes/No question; true for Yes.</summary>
        bool Prompt(string message, string title);

        /// <summary>A Yes/No question shown as a warning; true for Yes.</summary>
        bool WarningPrompt(string message, string title);

        /// <summary>
        /// Asks for the values of <paramref name="fields"/> (label to starting text). Returns the
        /// entered values by label, or null when cancelled.
        /// </summary>
        Dictionary<string, string> InputModal(string title, Dictionary<string, string> fields, string buttonText, string validationErrorMessage);

        /// <summary>Tells the user the server could not be reached.</summary>
        void SocketException();

        /// <summary>Asks whether cuts are optimised from the longest (true) or shortest (false); null when cancelled.</summary>
        bool? CutsFromLongestOrShortestPrompt();

        /// <summary>
        /// Shows the prompt modal the request describes and returns the button it was closed with.
        /// A dialog that can only ask yes or no answers the primary button or Cancel.
        /// </summary>
        ModalReturn PromptModal(PromptModalRequest request) =>
            Prompt(request.Message, request.Title) ? ModalReturn.Primary : ModalReturn.Cancel;
    }
}
