/*
 * Lists the five states that a file upload entry can have.
 */
namespace FendeVio.Modules.Main.UI.Cad;

public enum FileUploadEntryState
{
    Pending,
    Uploading,
    SuccessfullyUploaded,
    FailedToUpload,
    Skipped,
}
