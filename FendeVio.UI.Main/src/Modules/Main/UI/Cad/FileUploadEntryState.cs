/*
 * Upload states for one file entry, from pending through to its outcome.
 */
namespace FendeVio.Modules.Main.UI.Cad;

public enum FileUploadEntryState
{
    Pending,
    Uploading,
    SuccessfullyUploaded,
    FailedToUpload,
    Skipped
}
