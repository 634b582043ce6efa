/*
 * Drives a dialog that lists downloadable vendor catalogs, downloads and unpacks a chosen one, and
 * registers its database file with the catalog service. When the dialog opens, LoadList fetches
 * the available catalogs, sorts them by name and marks each one Ready or Available, depending on
 * whether its database file is under the master directory. DownloadCommand moves a chosen item
 * through Downloading and Unzipping to Ready. It first asks for another folder when the catalog is
 * already listed or already on disk, and it puts the item back in its earlier state if anything
 * inside its try block throws. Each CatalogListItem holds its own progress, state and cancellation
 * source, which CancelCommand and CanCloseDialog use to stop work in progress.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using FendeVio.Services;
using FendeVio.Services.IO;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using System.IO.Compression;
using System.IO;
using FendeVio.Services.API;
using System.ComponentModel;
using FendeVio.UIFramework.Dialogs;
using System.Threading;

namespace FendeVio.Controls.Vendors
{
    /// <summary>
    /// View model behind the catalog downloader dialog; IDialogAware supplies the opening hook that
    /// loads the list and the close check that guards running downloads.
    /// </summary>
    public class VendorDownloaderViewModel : ViewModelBase, IDialogAware
    {
        private readonly IAppService appService;
        private readonly ICatalogDownloadService catalogDownloadService;
        private readonly IFileService fileService;
        private readonly ICatalogService catalogService;
        private readonly IUserSettingsService userSettingsService;
        private readonly IMessageDialog messageDialog;
        /// <summary>
        /// Command fields start null and are built on first access by their matching properties, so
        /// every binding gets the same cached instance.
        /// </summary>
        private RelayCommand<CatalogListItem> downloadCommand;
        private RelayCommand<CatalogListItem> showUpdateNoteCommand;
        private RelayCommand<CatalogListItem> cancelCommand;
        private RelayCommand closeCommand;
        private RelayCommand closeNoteCommand;
        private RelayCommand agreeCommand;
        /// <summary>
        /// Replaced as a whole by LoadList; per-item changes are reported by each CatalogListItem,
        /// not by this list.
        /// </summary>
        private List<CatalogListItem> _catalogs;
        private string _statusMessage;
        /// <summary>
        /// Set only by AgreeCommand; nothing in this class ever sets it back to false.
        /// </summary>
        private bool _userHasAgreedToLicense;
        private bool _ShowUpdateNotes;
        private string _NoteText;
        private string _Title = "Catalog Downloader";

        /// <summary>
        /// Builds two fixed sample items and a placeholder status without any services, so only the
        /// bindable properties are usable from an instance made this way.
        /// </summary>
        public VendorDownloaderViewModel()
        {
            StatusMessage = "Status message here";
            Catalogs = new List<CatalogListItem>
            {
                new CatalogListItem(new AvailableCatalog
                {
                    Name = "Aldora Architectural",
                    PublishedAt = new DateTime(2020, 2, 14)
                }),
                new CatalogListItem(new AvailableCatalog
                {
                    Name = "CR Laurence",
                    PublishedAt = new DateTime(2019, 5, 12)
                })
            };
        }

        /// <summary>
        /// All services are stored as given with no null checks; download, listing and close-error
        /// paths all call through these fields.
        /// </summary>
        public VendorDownloaderViewModel(
            IAppService appService, 
            ICatalogDownloadService catalogDownloadService, 
            IFileService fileService,
            ICatalogService catalogService,
            IUserSettingsService userSettingsService,
            IMessageDialog messageDialog)
        {
            this.appService = appService;
            this.catalogDownloadService = catalogDownloadService;
            this.fileService = fileService;
            this.catalogService = catalogService;
            this.userSettingsService = userSettingsService;
            this.messageDialog = messageDialog;
        }

        public event Action<object> RequestClose;


        /// <summary>
        /// The command parameter is the list row the user acted on.
        /// </summary>
        public RelayCommand<CatalogListItem> DownloadCommand
        {
            get
            {
                return downloadCommand
                    ?? (downloadCommand = new RelayCommand<CatalogListItem>(ExecuteDownloadCommand));
            }
        }

        /// <summary>
        /// Runs as async void from the command, so every failure must be handled inside; the catch
        /// block shows the message and restores the row's earlier state.
        /// </summary>
        private async void ExecuteDownloadCommand(CatalogListItem item)
        {
            // Captured before anything changes, so a failed or cancelled download puts the row
            // back to Available or Ready instead of leaving it in Downloading or Unzipping.
            var originalState = item.State;

            try
            {
                // Rows already Downloading or Unzipping are rejected here, so a second click
                // cannot start a parallel download for the same row.
                if(item.State != CatalogListItemState.Available && item.State != CatalogListItemState.Ready)
                {
                    throw new InvalidOperationException("The catalog must be in the 'Available' or 'Ready'  state to begin downloading.");
                }

                // This one snapshot of the catalog list is used for both the duplicate checks
                // below and the final insert check, so it does not include entries added while the
                // download runs.
                var existingCatalogs = catalogService.Find();
                string databaseFileName = Path.GetFileName(item.DbFilePath);
                string targetDirectory = appService.MasterDirectory;
                // Only entries owned by the current user or shared (empty Uid) are considered, and
                // they match on file name alone, so the same database file name listed in any
                // folder counts as a match.
                var existingCatalog = existingCatalogs
                    .Where(c => c.Uid == appService.User.Uid || string.IsNullOrEmpty(c.Uid))
                    .ToList()
                    .FirstOrDefault(c => Path.GetFileName(c.FullPath) == Path.GetFileName(item.DbFilePath));

                // they've already downloaded this catalog before and it still exists, prompt download again
                if (existingCatalog != null && fileService.Exists(existingCatalog.FullPath))
                { 
                    // A null result means the user declined or cancelled the folder picker, and
                    // the null check further down stops the download.
                    targetDirectory = PromptForAlternativeDirectory(existingCatalog.FullPath, targetDirectory);
                }

                // there is a different file at the location, but it may not be listed in the data properly.
                // check for it.
                else if (IsInstalled(targetDirectory, item))
                {
                    // Reached only when no listed catalog matched by name but the file still sits
                    // at the default path; the check looks for an entry at that exact path owned
                    // by a different Uid.
                    if (ExistingCatalogIsListedAsPrivateForAnotherUser(item, existingCatalogs, targetDirectory))
                    {
                        // No is the default button; Yes lists the existing file as shared, No
                        // picks a new folder, Cancel stops.
                        var result = MessageBox.Show("This catalog is already installed at the default location '" + GetTargetPath(targetDirectory, item) + "' " +
                             "but was added as a private catalog for another user. Do you just want it list as a shared catalog in your vendors list?",
                             "List existing catalog as shared?",
                             MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.No);

                        if(result == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                        
                        if(result == MessageBoxResult.Yes)
                        {
                            // Adds a shared entry pointing at the file already on disk; the target
                            // folder stays the default, so the existence check below then stops
                            // before any download.
                            catalogService.Insert(new Catalog
                            {
                                Name = item.Name,
                                FullPath = GetTargetPath(targetDirectory, item)
                                //Uid intentionally null
                            });
                        }
                        else
                        {
                            // Choosing No downloads a fresh copy into a folder of the user's
                            // choice; a null result from the picker ends the command.
                            var tempTargetDirectory = new OpenFileDialogService().ShowOpenDirectoryDialog("Save Catalog to Folder");
                            if (tempTargetDirectory == null)
                            {
                                return;
                            }

                            targetDirectory = tempTargetDirectory;
                        }
                    }
                    else
                    {
                        // The file is on disk but not listed for another user, so the user is
                        // offered a different folder as in the first branch.
                        targetDirectory = PromptForAlternativeDirectory(GetTargetPath(targetDirectory, item), targetDirectory);
                    }
                }

                // they cancelled
                if (targetDirectory == null)
                {
                    return;
                }

                // the file exists but was not found in the database, so ask them to download it again elsewhere.
                if(IsInstalled(targetDirectory, item))
                {
                    // Runs for whichever folder was chosen, so a download never lands on top of an
                    // existing database file; extraction would skip existing files anyway.
                    MessageBox.Show("A catalog already exists with the same name at that location. " +
                        "The program will not overwrite an existing catalog. Delete those files first if you wish to replace them.");
                    return;
                }

                // The state and a new cancellation source are set before the first await, so
                // CancelCommand and CanCloseDialog can act on this row as soon as the download
                // starts.
                item.Progress = 0;
                item.State = CatalogListItemState.Downloading;
                item.CancellationTokenSource = new CancellationTokenSource();

                // Only the percentage from the progress callback is used; the megabytes-read value
                // is ignored. The returned path points to the downloaded zip, which is deleted
                // only after a successful install.
                var zipFilePath = await catalogDownloadService.DownloadCatalog(item.Link, (mbRead, percentComplete) =>
                {
                    item.Progress = percentComplete;
                }, item.CancellationTokenSource.Token);

                // Unzipping still counts as in-progress for CancelCommand and CanCloseDialog, and
                // the same token is passed on to extraction.
                item.State = CatalogListItemState.Unzipping;

                if (targetDirectory == null)
                {
                    targetDirectory = appService.MasterDirectory;
                }

                // Extraction runs on a worker thread so the dialog stays responsive; a
                // cancellation between entries throws and lands in the catch block below.
                await Task.Run(() => ExtractFilesThatDoNotExist(zipFilePath, targetDirectory, item.CancellationTokenSource.Token));

                string fullMdbPath;
                using (var stream = ZipFile.Open(zipFilePath, ZipArchiveMode.Read))
                {
                    // The archive is opened a second time only to find the first entry ending in
                    // .mdb or .accdb, whose path becomes the registered catalog path; an archive
                    // without one fails the install after extraction.
                    var mdbEntry = stream.Entries.FirstOrDefault(e => e.Name.EndsWith(".mdb") || e.Name.EndsWith(".accdb"));
                    if (mdbEntry == null)
                    {
                        throw new Exception("No database file was found in the package from the server.");
                    }

                    var mdbEntryFullName = mdbEntry.FullName;

                    // Zip entry names use forward slashes, so for example entry "Vendor/Cat.mdb"
                    // under target "C:\Master" becomes "C:\Master\Vendor\Cat.mdb".
                    fullMdbPath = Path.Combine(targetDirectory, mdbEntryFullName.Replace("/", "\\"));
                }

                // the ClassicPPE/OE13 catalog is listed at 2 different paths in this app for some reason,
                // check for it here so it's not listed twice.
                if(!existingCatalogs.Any(c => c.FullPath == fullMdbPath))
                {
                    // The path check above is exact string equality against the snapshot taken
                    // before the download; new entries carry the current user's Uid, which makes
                    // them private to that user.
                    catalogService.Insert(new Catalog
                    {
                        Name = item.Name,
                        FullPath = fullMdbPath,
                        Uid = appService.User.Uid
                    });
                }

                // Ready is set before the zip is deleted, so if the delete throws, the catch block
                // sets the state back to its original value even though the files are already
                // installed.
                item.State = CatalogListItemState.Ready;

                fileService.Delete(zipFilePath);
            }
            catch (Exception ex)
            {
                // Cancellation also ends up here, as the exception thrown by the token, and its
                // message is shown like any other error.
                MessageBox.Show(ex.Message);
                item.State = originalState;
            }
        }
        public RelayCommand<CatalogListItem> ShowUpdateNoteCommand
        {
            get
            {
                return showUpdateNoteCommand
                    ?? (showUpdateNoteCommand = new RelayCommand<CatalogListItem>(ExecuteShowUpdateNoteCommand));
            }
        }

        /// <summary>
        /// Opens the note panel and shows the selected row's notes; CloseNoteCommand hides the
        /// panel but leaves NoteText as it was.
        /// </summary>
        private void ExecuteShowUpdateNoteCommand(CatalogListItem item)
        {
            ShowUpdateNotes = true;
            NoteText = item.Notes;
        }

        /// <summary>
        /// Extracts every archive entry whose resolved target does not exist yet, creating folders
        /// as needed; existing files are skipped, never overwritten.
        /// </summary>
        private void ExtractFilesThatDoNotExist(string zipFilePath, string targetDirectory, CancellationToken cancellationToken)
        {
            using (var zipArchive = ZipFile.Open(zipFilePath, ZipArchiveMode.Read))
            {
                foreach (var entry in zipArchive.Entries)
                {
                    // Checked once per entry, so cancelling stops extraction between files but not
                    // in the middle of one.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }

                    // Every entry path goes through GetEntryPath, which throws for names that
                    // resolve outside the target folder.
                    var entryPath = GetEntryPath(targetDirectory, entry.FullName);

                    // Anything already present is left untouched, which also covers directory
                    // entries that already exist.
                    if(fileService.Exists(entryPath))
                    {
                        continue;
                    }

                    // Zip archives mark directory entries with a trailing slash and no content, so
                    // these only need the folder created.
                    if (entry.FullName.EndsWith("/"))
                    {

                        fileService.EnsureDirectoryExists(entryPath);
                    }
                    else
                    {
                        // The parent folder is taken from the entry's relative name and combined
                        // with the target; an empty result means the file sits at the archive root
                        // and needs no extra folder.
                        var parentDirectory = fileService.GetParentDirectoryPath(entry.FullName);
                        if (parentDirectory != string.Empty)
                        {
                            fileService.EnsureDirectoryExists(Path.Combine(targetDirectory, parentDirectory));
                        }

                        // ExtractToFile without the overwrite flag throws if the file appeared
                        // after the existence check above.
                        entry.ExtractToFile(entryPath);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves an entry name to an absolute path and requires it to stay under the target
        /// folder.
        /// </summary>
        private static string GetEntryPath(string targetDirectory, string entryFullName)
        {
            // A null or empty target means the current working directory; the trailing separator
            // added below stops a sibling such as "C:\MasterOld" from passing the prefix test for
            // "C:\Master".
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(targetDirectory) ? "." : targetDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            // GetFullPath collapses ".." segments before the comparison, so "Sub/Cat.mdb" under
            // "C:\Master\" gives "C:\Master\Sub\Cat.mdb" and passes, while "../x.mdb" gives
            // "C:\x.mdb" and throws.
            var fullPath = Path.GetFullPath(Path.Combine(basePath, entryFullName));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("The package from the server contains an entry outside of the target folder: " + entryFullName);
            }

            return fullPath;
        }

        /// <summary>
        /// True when any listed catalog sits at exactly the default target path and its Uid differs
        /// from the current user's.
        /// </summary>
        private bool ExistingCatalogIsListedAsPrivateForAnotherUser(CatalogListItem item, 
            IEnumerable<Catalog> catalogs, string targetDirectory)
        {
            return catalogs.Any(c => c.FullPath == GetTargetPath(targetDirectory, item) && c.Uid != appService.User.Uid);
        }

        /// <summary>
        /// Returns null when the user answers No, otherwise whatever folder the picker returns,
        /// which starts at the given default folder.
        /// </summary>
        public string PromptForAlternativeDirectory(string existingFilePath, string defaultDirectory)
        {
            if (MessageBox.Show("This catalog appears to already exist in your list of catalogs at the location " +
                $"'{existingFilePath}'. Download a copy to another location?\r\n\r\n" +
                "Choosing yes will not overwrite existing files.", "Install another copy?",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                == MessageBoxResult.No)
            {
                // No is both the default button and the decline answer, so simply pressing Enter
                // does not start a second copy.
                return null;
            }

            var targetDirectory = new OpenFileDialogService().ShowOpenDirectoryDialog("Save Catalog to Folder", defaultDirectory);

            return targetDirectory;
        }

        public RelayCommand<CatalogListItem> CancelCommand
        {
            get
            {
                return cancelCommand
                    ?? (cancelCommand = new RelayCommand<CatalogListItem>(ExecuteCancelCommand));
            }
        }

        /// <summary>
        /// Allowed only while the row is Downloading or Unzipping; a rejected call throws, and the
        /// empty catch below swallows it without any message.
        /// </summary>
        private async void ExecuteCancelCommand(CatalogListItem item)
        {
            try
            {
                if (item.State != CatalogListItemState.Downloading && item.State != CatalogListItemState.Unzipping)
                {
                    throw new InvalidOperationException("The catalog must be in the 'Downloading' state to cancel.");
                }

                // Signalling the token makes the running download or extraction throw inside
                // ExecuteDownloadCommand, whose catch block then restores that row's original
                // state.
                item.CancellationTokenSource.Cancel();
                item.Progress = 0;
                item.State = CatalogListItemState.Available;

                var zipFilePath = await catalogDownloadService.DownloadCatalog(item.Link, (mbRead, percentComplete) =>
                {
                    item.Progress = percentComplete;
                }, item.CancellationTokenSource.Token);
            }
            catch (Exception)
            {
            }
        }

        public RelayCommand CloseCommand
        {
            get
            {
                return closeCommand
                    ?? (closeCommand = new RelayCommand(ExecuteCloseCommand));
            }
        }

        /// <summary>
        /// Raises RequestClose for the host to close the dialog; the host's CanCloseDialog check is
        /// where running downloads are handled.
        /// </summary>
        private void ExecuteCloseCommand()
        {
            try
            {
                RequestClose?.Invoke(null);
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error while closing", ex);
            }
        }

        public RelayCommand CloseNoteCommand
        {
            get
            {
                return closeNoteCommand
                    ?? (closeNoteCommand = new RelayCommand(ExecuteCloseNoteCommand));
            }
        }

        private void ExecuteCloseNoteCommand()
        {
            try
            {
                ShowUpdateNotes = false;

            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error while closing", ex);
            }
        }

        public RelayCommand AgreeCommand
        {
            get
            {
                return agreeCommand
                    ?? (agreeCommand = new RelayCommand(ExecuteAgreeCommand));
            }
        }

        /// <summary>
        /// Only flips the agreement flag; the license text itself comes from LicenseAgreement.
        /// </summary>
        private void ExecuteAgreeCommand()
        {
            try
            {
                UserHasAgreedToLicense = true;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// Set raises PropertyChanged only when the value actually changes, which is also true of
        /// the other Set-backed properties.
        /// </summary>
        public List<CatalogListItem> Catalogs
        {
            get { return _catalogs; }
            set { Set(() => Catalogs, ref _catalogs, value); }
        }

        public string StatusMessage
        {
            get { return _statusMessage; }
            set { Set(() => StatusMessage, ref _statusMessage, value); }
        }

        public bool UserHasAgreedToLicense
        {
            get { return _userHasAgreedToLicense; }
            set { Set(() => UserHasAgreedToLicense, ref _userHasAgreedToLicense, value); }
        }
        /// <summary>
        /// Starts as "Catalog Downloader"; like the two properties below, it notifies by hand and
        /// only when the value differs.
        /// </summary>
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    RaisePropertyChanged("Title");
                }
            }
        }
        public bool ShowUpdateNotes
        {
            get { return _ShowUpdateNotes; }
            set
            {
                if (_ShowUpdateNotes != value)
                {
                    _ShowUpdateNotes = value;
                    RaisePropertyChanged("ShowUpdateNotes");
                }
            }
        }
        public string NoteText
        {
            get { return _NoteText; }
            set
            {
                if (_NoteText != value)
                {
                    _NoteText = value;
                    RaisePropertyChanged("NoteText");
                }
            }
        }

        /// <summary>
        /// Async void because the dialog hook returns nothing; LoadList catches its own errors and
        /// reports them through StatusMessage.
        /// </summary>
        public async void OnDialogOpening(DialogParameters parameters)
        {
            await LoadList();
        }

        /// <summary>
        /// Returns false only when a catalog is still busy and the user chooses to keep the dialog
        /// open; any error while checking still allows the close.
        /// </summary>
        public bool CanCloseDialog()
        {
            try
            {
                if (Catalogs == null)
                {
                    return true;
                }

                // Any state other than Available or Ready counts as busy, such as Downloading or
                // Unzipping.
                if (Catalogs.Any(c => c.State != CatalogListItemState.Available && c.State != CatalogListItemState.Ready))
                {
                    if (MessageBox.Show("One or more catalogs are still installing. Cancel those and close anyway?", "Cancel catalogs?",
                        MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // The null-conditional skips rows that never started a download;
                        // cancelling lets each running download end through its own catch block.
                        Catalogs.ForEach(c => c.CancellationTokenSource?.Cancel(false));
                        return true;
                    }

                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                messageDialog.ShowError("Error while closing", ex);
                return true;
            }

        }

        /// <summary>
        /// Fixed license text; it is a verbatim string, so each doubled quote shows as a single
        /// quote character.
        /// </summary>
        public string LicenseAgreement
        {
            get
            {
                return   @"RENSATIA SOLUTIONS, LLC LICENSE AGREEMENT

DO NOT USE this product until Licensee carefully reads the following terms 
and conditions.  Using this product indicates that the single end-user of 
this software (the ""Licensee"") accepts these terms and conditions.  If 
Licnesee objects to any term or condition, then immediately return this 
product to the place of purchase.

The following terms and conditions apply to all users, whether trial or
registered. Trial users will hereby be referred to as the Licensee for this
purpose.These same terms and conditions apply when a trial user either
extends the trial period or purchases the product.

USE OF MANUFACTURER CATALOGS

Rensatia Solutions, LLC, the parent of CALVOBEX Estimating and
all of its properties and products, does not express or imply any warranty
for the contents or accuracy of this catalog information. The accuracy and
completeness of the data included in CALVOBEX software catalogs is not guaranteed
in any way and must be thoroughly checked by the Licensee.CALVOBEX has no
expressed or implied obligation to provide current catalog information for
its manufacturer catalogs, but will make every effort to provide current
information for said catalogs. The Licensee must be aware that manufacturer
catalogs may or may not be checked and approved by the actual manufacturer
of the material.There is no guarantee or warranty by the manuafacturer of the
material presented in a catalog as to its accuracy or completeness.All
information produced by the CALVOBEX software and the selected manufacturer
should be confirmed before deemed reliable by the Licensee and/or
the manufacturer itself.

ENTIRE AGREEMENT

Licensee acknowledges that Licensee has read this agreement and understands
this agreement (the ""Agreement"") is the final, complete and exclusive
statement of the entire agreement between Rensatia Solutions, LLC
(""Rensatia"") and Licensee.This Agreement supersedes any prior and
contemporaneous proposals, purchase orders, advertisements, and all other
communications in relation to the subject matter of this agreement, whether
oral or written.  No terms or conditions, other than those contained in
this Agreement, and no other understanding or agreement which in any way
modifies these terms and conditions, shall be binding upon Rensatia unless made
by a written agreement, executed by duly authorized representatives of both
Rensatia and Licensee.


LICENSED SOFTWARE AND DOCUMENTATION LICENSE

1.  Rensatia hereby grants Licensee a non-exclusive, non-transferrable and
perpetual license to use the enclosed computer software (the ""Licensed 
Software"") and the associated printed documentation (the ""Documentation""), 
subject to the limitations set forth in this Agreement (the ""License"").  
Licensee may use the Licensed Software only on one central processing unit
with one input terminal.All right, title and interest to the Licensed
Software and the Documentation are, and shall remain, in Rensatia or Rensatia's 
licensors, as the case may be.  Licensee have no right of access to the
source code of the Licensed Software.  Licensee is not entitled to updates
or upgrades of the Licensed Software or Documentation.  

2.  Licensee may not alter, assign, create derivative works, decompile,
disassemble, distribute, lease, modify, reverse engineer, sublicense,
transfer or translate in any way the Licensed Software or Documentation;
        provided, however, that Licensee may permanently and
        simultaneously transfer all of the Licensed Software, Documentation and the
License if: a) Licensee delivers to the transferee the Licensed Software
and Documentation; b) notify Rensatia in writing of such transfer; and c) 
destroy any archival/backup copy.Licensee agrees that the transferee must
expressly accept all terms and conditions of this Agreement.

3.  Licensee MAY NOT COPY the Licensed Software or Documentation;
        provided, however, that Licensee may make one(1) copy of the Licensed
Software for archival/backup purposes.

4.  If either the Licensed Software or Documentation is used in any way not
expressly and specifically permitted by this License, then the License
shall immediately terminate.  Upon the termination of the License, Licensee
shall thereafter make no further use of the Licensed Software or
Documentation, and Licensee shall return to Rensatia all licensed materials
at the expense of the Licensee.


WARRANTIES

1.  LIMITED WARRANTY ON DISTRIBUTION MEDIA.For a period of thirty (30)
days following the date of delivery of the Licensed Software and
Documentation to Licensee as the original licensee, if evidenced by
Licensee's receipt as such, (the ""Warranty Period"") Rensatia warrants the 
DISTRIBUTION MEDIA(the ""Media""), such as diskettes or CDs, on which the
Licensed Software is embodied to be free from defects in materials and
workmanship under normal use.The warranty is personal to Licensee, and
no warranty is made to Licensee's transferees.  Any implied warranties of 
merchantability or fitness for a particular purpose for the media are
limited in duration to the Warranty Period, after which time all
warranties, of whatever nature, are specifically disclaimed.

2. NO WARRANTY ON LICENSED SOFTWARE OR DOCUMENTATION.Rensatia licenses the
Licensed Software and Documentation solely on an ""AS IS"" basis without
warranties of any kind, such as warranties of merchantability or fitness
for any particular purpose.The entire risk of quality and performance is 
with Licensee.  The Software and Documentation are not represented to be
error-free.If either the Licensed Software, Documentation or both prove
to be defective, Licensee assumes the entire cost of all servicing,
correction or repair.

3.  The foregoing warranty gives Licensee specific legal rights, and
Licensee may also have other rights which vary from state to state.Some
states do not allow the limitation or exclusion of implied warranties, so
the above limitations may not apply to Licensee.


REMEDY FOR DEFECTIVE MEDIA

Licensee's sole and exclusive remedy in the event of a defect in a 
warranted item is expressly limited to replacement of the defective
media.  To receive a replacement, Licensee must send the
defective media, with proof of purchase, to Rensatia at the address
indicated below, postage pre-paid and postmarked within the Warranty
Period.In no event shall Rensatia be liable for any other obligations or
liabilities including, but not limited to, liability for damages(whether
general or special, direct or indirect, consequential, incidental,
exemplary), or for any claim for the loss of profits, business or
information, or damage to good will even if Rensatia has been advised of the
possibility of such damages.In any event, Rensatia's maximum liability shall 
be limited to the amount of the purchase price.  

Some states do not allow the limitation or exclusion of incidental or
consequential damages, so the above limitations may not apply to Licensee.


U.S. GOVERNMENT RESTRICTED RIGHTS LEGEND

The Licensed Software and Documentation have been developed exclusively at
private expense, and are provided with RESTRICTED RIGHTS.Use, duplication
or disclosure by the Government is subject to restrictions as set forth in
subparagraph (c)(1)(ii) of the Rights in Technical Data and Computer
Licensed Software clause at DFARS 252.227-7013.  Rensatia is the Contractor,
and is located at 100 Sample Street #1, Exampletown, CA 90000, (555)555-0100.


MISCELLANEOUS

This Agreement shall be considered severable, and if for any reason any
term or condition is determined to be invalid, illegal or unenforceable
under current or future law, such invalidity shall not impair the operation
of, or otherwise effect, the valid terms and conditions of this Agreement,
so long as the intent of this Agreement is maintained.

This Agreement shall be governed by, construed and enforced in accordance
with the laws of the Commonwealth of California, with the exception of
its conflict of law provisions.The parties consent to the personal
jurisdiction of the Commonwealth of California and agree that any legal
proceedings arising out of this Agreement shall be conducted solely in such
Commonwealth.

No action, regardless of form, arising out of this Agreement may be brought
by either party more than one (1) year after a claim has accrued.

Copyright (C) 1985, 2019 Rensatia Solutions, LLC.  All rights reserved";
            }
        }

        /// <summary>
        /// Replaces the whole list on each call; if the service throws, the previous Catalogs value
        /// stays and only the status text changes.
        /// </summary>
        public async Task LoadList()
        {
            StatusMessage = "Finding available catalogs...";
            try
            {
                var availableCatalogs = await catalogDownloadService.GetAvailableCatalogs();
                // Sorts in place by name using the string's culture-aware CompareTo before the
                // list rows are built.
                availableCatalogs.Sort((c1, c2) => c1.Name.CompareTo(c2.Name));

                Catalogs = availableCatalogs.Select(c => new CatalogListItem(c)).ToList();

                // check for existing catalogs and mark them as installed.
                Catalogs.ForEach(c =>
                {
                    // Each row starts as Ready when its database file already exists under the
                    // master directory, otherwise Available; rows with no DbFilePath are always
                    // Available.
                    c.State = IsInstalled(appService.MasterDirectory, c) ? CatalogListItemState.Ready : CatalogListItemState.Available;
                });

                StatusMessage = null;
            }
            catch (Exception)
            {
                // A null StatusMessage on success and this text on failure let the view tell the
                // two cases apart.
                StatusMessage = "Error finding catalogs"; 
            }
        }

        /// <summary>
        /// A row with no database path can never count as installed, which also keeps GetTargetPath
        /// from being called with a null path.
        /// </summary>
        private bool IsInstalled(string tragetDirectory, CatalogListItem item)
        {
            if (item.DbFilePath == null)
            {
                return false;
            }

            return fileService.Exists(GetTargetPath(tragetDirectory, item));
        }

        private string GetTargetPath(string tragetDirectory, CatalogListItem item)
        {
            // A null folder falls back to the master directory; DbFilePath is treated as relative,
            // so "Vendor\Cat.mdb" under "C:\Master" gives "C:\Master\Vendor\Cat.mdb".
            return Path.Combine(tragetDirectory ?? appService.MasterDirectory, item.DbFilePath);
        }
    }

    /// <summary>
    /// One bindable row of the downloader list: fixed catalog details plus the progress, state and
    /// cancellation source that change during a download.
    /// </summary>
    public class CatalogListItem : ViewModelBase
    {
        /// <summary>
        /// Copies the server's catalog details; State starts at the enum's default until LoadList
        /// sets Ready or Available.
        /// </summary>
        public CatalogListItem(AvailableCatalog availableCatalog)
        {
            Link = availableCatalog.Link;
            Name = availableCatalog.Name;
            PublishedAt = availableCatalog.PublishedAt;
            VendorId = availableCatalog.VendorIdentifier;
            DbFilePath = availableCatalog.DbFilePath;
            Notes = availableCatalog.Notes;
        }

        public string Link { get; private set; }
        public string Name { get; private set; }
        public DateTime PublishedAt { get; private set; }

        public string VendorId { get; internal set; }
        public string DbFilePath { get; internal set; }
        public string ZipFilePath { get; internal set; }
        public string Notes { get; internal set; }

        private double _progress;
        public double Progress
        {
            get { return _progress; }
            set { Set(() => Progress, ref _progress, value); }
        }

        private CatalogListItemState _state;
        public CatalogListItemState State
        {
            get { return _state; }
            set { Set(() => State, ref _state, value); }
        }

        /// <summary>
        /// Null until the first download of this row; ExecuteDownloadCommand creates a new one for
        /// each attempt, and the cancel and close paths signal it.
        /// </summary>
        internal CancellationTokenSource CancellationTokenSource { get; set; }
    }
   
}
