/*
 * Shows a "please wait" dialog that runs work once the dialog has been drawn, then closes itself
 * with a success flag. The work comes in the dialog parameters as either a synchronous Action
 * under "task" or a Task under "asyncTask". It runs after rendering, so the dialog is already
 * visible while it runs.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using FendeVio.UIFramework.Dialogs;
using FendeVio.UIFramework.Mvvm;
using System.Windows;
using System.Threading.Tasks;
using FendeVio.Services;

namespace FendeVio.Controls.Messages
{
    public class RunningTaskMessageViewModel : ViewModelBase, IDialogAware, IDialogRenderedAware
    {
        private string _title = "Running Task";
        private string _message = "Processing. Please wait.";
        private Action taskToRun;
        private Task asyncTask;

        public RunningTaskMessageViewModel()
        {

        }

        public string Title
        {
            get { return _title; }
            set { Set(ref _title, value); }
        }

        public string Message
        {
            get { return _message; }
            set { Set(ref _message, value); }
        }

        public event Action<object> RequestClose;

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogOpening(DialogParameters parameters)
        {
            // When both "task" and "asyncTask" are given, the Action wins and the Task is never
            // awaited.
            taskToRun = parameters.GetValue<Action>("task");

            asyncTask = parameters.GetValue<Task>("asyncTask");

            Message = parameters.GetValue<string>("message");
        }

        /// <summary>
        /// Being async void, this method returns to the caller at the first await. Exceptions from
        /// the work are caught inside it, so they never escape to the caller.
        /// </summary>
        public async void OnDialogRendered()
        {
            bool taskCompleted = false;

            try
            {
                if (taskToRun != null)
                {
                    // Runs on the calling thread, here the UI thread, so the dialog does not
                    // repaint until the Action returns.
                    taskToRun();
                }
                else
                {
                    await asyncTask;
                }

                taskCompleted = true;
            }
            catch (Exception ex)
            {
                // A message containing "currently in use" gets the friendlier database-locked
                // notice. Any other error shows the raw exception message.
                if (ex.Message.Contains("currently in use"))
                {
                    MessageBox.Show("The database file appears to be in use by another program or user. Please be sure nothing else is using the file and try again.\r\nIf the issue persists, a restart of the computer hosting the file may be required.", "Unable to Update", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    MessageBox.Show("Error during update operation: " + ex.Message);
                }

                taskCompleted = false;
            }

            // The host gets true on success or false on failure as the close result.
            RequestClose?.Invoke(taskCompleted);
        }

        public void OnDialogClosing()
        {

        }
    }
}
