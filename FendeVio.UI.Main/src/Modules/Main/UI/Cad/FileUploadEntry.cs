/*
 * Holds one file queued for upload: its fixed local path, the resource name it will be stored
 * under, and its upload state and message. Each of the last three raises change notifications, so
 * a bound list updates as the upload proceeds.
 */
using Prism.Mvvm;

namespace FendeVio.Modules.Main.UI.Cad
{
    public class FileUploadEntry : BindableBase
    {
        private string _resourceName;
        private FileUploadEntryState _state;
        private string _statusMessage;

        public FileUploadEntry(string filePath, string resourceName)
        {
            FilePath = filePath;
            // Sets the field directly, so no change notification is raised during construction.
            _resourceName = resourceName;
        }

        public string FilePath { get; }
        
        public string ResourceName
        {
            get => _resourceName;
            set => SetProperty(ref _resourceName, value);
        }

        public FileUploadEntryState State
        {
            get => _state;
            set => SetProperty(ref _state, value);
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }
    }
}
