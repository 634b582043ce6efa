/*
 * Holds the image chosen for one cover-page anchor, both as a displayable bitmap and as the raw
 * bytes saved in an ImageMapping. The constructor gathers candidate images into Options: the
 * mapping's own bytes (preselected), logos of the job's contractor, developer and architect, and
 * JPG/PNG files up to 400 KB from Documents\FendeVio\16\Images. Unreadable images are skipped.
 * While isInitilizing is set, selecting an image leaves RawBytes and the designer alone.
 * Afterwards each selection change rewrites RawBytes as PNG and asks the designer proxy to
 * refresh. GetAnchorImageMapping hands the current bytes back as a mapping.
 */
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using FendeVio.Models;

namespace FendeVio.UI.Main.UI.CoverPage
{
    public class ImageMapViewModel : BindableBase
    {
        private readonly ICoverPageDesignerProxy _coverPageDesignerProxy;
        /// <summary>
        /// True only while the main constructor runs; the SelectedImage setter checks it so the
        /// stored bytes are not re-encoded during setup.
        /// </summary>
        bool isInitilizing;

        private string _anchorName;
        
        [Newtonsoft.Json.JsonIgnore]
        private BitmapImage _selectedImage;
        
        private byte[] _rawBytes;
        
        [Newtonsoft.Json.JsonIgnore]
        private DelegateCommand _browseCommand;

        [Newtonsoft.Json.JsonIgnore]
        private DelegateCommand<ImageMapViewModel> _clearImageDataCommand;

        [Newtonsoft.Json.JsonIgnore]
        private ObservableCollection<BitmapImage> _options = new ObservableCollection<BitmapImage>();
        /// <summary>
        /// Base64 SHA-256 hashes written only by AddImageOptionIfNotDuplicate. Images added by the
        /// constructor or by browsing are not recorded, so duplicates are caught only among that
        /// method's own calls.
        /// </summary>
        private HashSet<string> _optionHashes = new HashSet<string>();

        /// <summary>
        /// Leaves Options empty and the proxy null, so selection changes update RawBytes but
        /// trigger no refresh.
        /// </summary>
        public ImageMapViewModel() { }

        public ImageMapViewModel(ImageMapping imageMapping, Job job, ICoverPageDesignerProxy coverPageDesignerProxy = null)
        {
            if (imageMapping == null)
                throw new ArgumentNullException(nameof(imageMapping), "ImageMapping parameter cannot be null");

            isInitilizing = true;

            AnchorName = imageMapping.Anchor ?? string.Empty;
            // RawBytes keeps the mapping's bytes as they are. If they cannot be decoded below,
            // there is no selection but the bytes are still kept.
            RawBytes = imageMapping.Bytes;

            if(RawBytes != null)
            {
                var image = TryGetImageFromBytes(RawBytes);

                if(image != null)
                {
                    Options.Add(image);
                    SelectedImage = image;
                }
            }

            if (job != null)
            {
                // Add logos from job entities

                if (job.Contractor != null)
                {
                    var bytes = job.Contractor.Logo;

                    // A null logo decodes to null and is not added.
                    var img = TryGetImageFromBytes(bytes);

                    if(img != null)
                        Options.Add(img);
                }

                if (job.Developer != null)
                {
                    var bytes = job.Developer.Logo;

                    var img = TryGetImageFromBytes(bytes);

                    if (img != null)
                        Options.Add(img);
                }

                if (job.Architect != null)
                {
                    var bytes = job.Architect.Logo;

                    var img = TryGetImageFromBytes(bytes);

                    if (img != null)
                        Options.Add(img);
                }
            }

            // Add logos from documents folder
            try
            {
                string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                string imagesDir = Path.Combine(documentsPath, "FendeVio", "16", "Images");

                if (Directory.Exists(imagesDir))
                {
                    // Extension matching ignores case, so "LOGO.PNG" is included while ".gif" or
                    // ".bmp" files are skipped.
                    var imageFiles = Directory.GetFiles(imagesDir, "*.*")
                        .Where(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
                                    f.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase) ||
                                    f.EndsWith(".png", StringComparison.OrdinalIgnoreCase));

                    foreach (var file in imageFiles)
                    {
                        var fileInfo = new FileInfo(file);
                        // Here the bound is inclusive, so a file of exactly 409,600 bytes is
                        // accepted.
                        if (fileInfo.Length <= 400 * 1024) // 400KB
                        {
                            try
                            {
                                byte[] bytes = File.ReadAllBytes(file);
                                var img = GetImageFromBytes(bytes);

                                if(img != null && !Options.Contains(img)) 
                                    Options.Add(img);
                            }
                            catch { /* Ignore unreadable files */ }
                        }
                    }
                }
            }
            catch { /* Ignore IO errors */ }

            _coverPageDesignerProxy = coverPageDesignerProxy;

            isInitilizing = false;
        }

        public string AnchorName
        {
            get => _anchorName;
            set => SetProperty(ref _anchorName, value);
        }

        [Newtonsoft.Json.JsonIgnore]
        public BitmapImage SelectedImage
        {
            get => _selectedImage;
            set
            {
                // SetProperty returns false when the same image is set again, so re-selecting it
                // neither re-encodes nor refreshes.
                if (SetProperty(ref _selectedImage, value) && !isInitilizing)
                {
                    if (value == null)
                    {
                        RawBytes = null;
                    }
                    else
                    {
                        // The bitmap is re-encoded as PNG, so picking a JPEG option stores PNG
                        // bytes; if encoding fails, RawBytes becomes null.
                        RawBytes = GetBytesFromImage(value);
                    }
                    _coverPageDesignerProxy?.Refresh();
                }
            }
        }
        
        /// <summary>
        /// Performs the same byte update and refresh as the SelectedImage setter, without the
        /// isInitilizing check.
        /// </summary>
        private void OnSelectedImageChanged(BitmapImage newImage)
        {
            RawBytes = newImage == null ? null : GetBytesFromImage(newImage);
            _coverPageDesignerProxy?.Refresh();
        }

        [Newtonsoft.Json.JsonIgnore]
        public ObservableCollection<BitmapImage> Options
        {
            get => _options;
            set => SetProperty(ref _options, value);
        }

        public byte[] RawBytes
        {
            get => _rawBytes;
            set => SetProperty(ref _rawBytes, value);
        }

        [Newtonsoft.Json.JsonIgnore]
        public DelegateCommand BrowseCommand => _browseCommand ?? (_browseCommand = new DelegateCommand(OnBrowse));

        private void OnBrowse()
        {
            // Ensure dir exists
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // The same folder the constructor scans; it is created if missing so the dialog can
            // open there.
            string initialDir = Path.Combine(documentsPath, "FendeVio", "16", "Images");
            if (!Directory.Exists(initialDir))
            {
                Directory.CreateDirectory(initialDir);
            }

            var dlg = new OpenFileDialog
            {
                Title = "Select an image",
                Filter = "All supported graphics|*.jpg;*.jpeg;*.png;|JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg|PNG (*.png)|*.png",
                InitialDirectory = initialDir
            };

            if (dlg.ShowDialog() == true)
            {
                string extension = Path.GetExtension(dlg.FileName).ToLowerInvariant();
                byte[] rawBytes = File.ReadAllBytes(dlg.FileName);

                // The size is checked on the bytes read: more than 409,600 bytes is rejected, and
                // exactly 409,600 is allowed.
                if (rawBytes.Length > 400 * 1024) // 400 KB
                {
                    MessageBox.Show("File is too large. Max size is 400KB.", "Invalid Image", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                try
                {
                    var img = GetImageFromBytes(rawBytes);
                    if (img != null)
                    {
                        Options.Add(img);
                        // Selecting first makes the setter write PNG-encoded bytes, and the next
                        // line then replaces them with the file's original bytes, so the mapping
                        // keeps the file data unchanged.
                        SelectedImage = img;
                    }
                    RawBytes = rawBytes;
                }
                catch (Exception)
                {
                    MessageBox.Show("Failed to load image. The file may be corrupted or unsupported.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Returns null when there are no bytes, so a cleared anchor yields no mapping.
        /// </summary>
        public ImageMapping GetAnchorImageMapping()
        {
            if (RawBytes != null)
            {
                return new ImageMapping(AnchorName, RawBytes);
            }
            return null;
        }

        /// <summary>
        /// OnLoad reads the whole stream during EndInit, so disposing the stream on return is fine.
        /// Freeze makes the bitmap immutable and usable from other threads. Null input returns
        /// null, and undecodable bytes throw.
        /// </summary>
        public BitmapImage GetImageFromBytes(byte[] bytes)
        {
            if (bytes == null)
                return null;

            using (var stream = new MemoryStream(bytes))
            {
                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.StreamSource = stream;
                bmp.EndInit();
                bmp.Freeze();
                return bmp;
            }
        }

        /// <summary>
        /// Turns decoding exceptions into null, so a bad stored image or logo is skipped instead of
        /// failing construction.
        /// </summary>
        private BitmapImage TryGetImageFromBytes(byte[] bytes)
        {
            try
            {
                return GetImageFromBytes(bytes);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Any encoding failure returns null rather than throwing.
        /// </summary>
        private byte[] GetBytesFromImage(BitmapImage image)
        {
            if (image == null)
                return null;

            try
            {
                var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                using (var stream = new MemoryStream())
                {
                    encoder.Save(stream);
                    return stream.ToArray();
                }
            }
            catch
            {
                return null;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public DelegateCommand<ImageMapViewModel> ClearImageDataCommand => _clearImageDataCommand ?? (_clearImageDataCommand = new DelegateCommand<ImageMapViewModel>(ClearImageData));

        /// <summary>
        /// The command parameter is ignored; this instance's selection is cleared. Outside
        /// initialization that also nulls RawBytes and refreshes the designer.
        /// </summary>
        private void ClearImageData(ImageMapViewModel model)
        {
            SelectedImage = null;
        }

        /// <summary>
        /// Adds an image to the Options list only if it's not a duplicate.
        /// Duplicate detection is based on a hash of the image bytes.
        /// </summary>
        public void AddImageOptionIfNotDuplicate(byte[] imageBytes)
        {
            // imageBytes must be non-null, because hashing null throws before the duplicate check.
            string hash = GetImageHash(imageBytes);
            if (_optionHashes.Contains(hash))
                return; // Duplicate found, skip

            var img = GetImageFromBytes(imageBytes);
            if (img != null)
            {
                Options.Add(img);
                // The hash is recorded only after a successful decode, so bytes that fail to
                // decode throw above and are not marked as seen.
                _optionHashes.Add(hash);
            }
        }

        private string GetImageHash(byte[] bytes)
        {
            using (var sha256 = SHA256.Create())
            {
                // A SHA-256 digest is 32 bytes, which encodes to a 44-character Base64 string.
                return Convert.ToBase64String(sha256.ComputeHash(bytes));
            }
        }
    }
}
