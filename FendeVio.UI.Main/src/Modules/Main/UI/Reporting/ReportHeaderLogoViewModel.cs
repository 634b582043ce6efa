/*
 * Keeps the list of candidate report-header logos and the one the user has picked, and exposes the
 * pick both as a frozen BitmapImage for display and as PNG bytes for saving. LoadFrom and
 * ApplyBytes fill Options from byte arrays: the job override, the company, the contacts and the
 * files in a Documents Images folder. Every candidate goes through TryAddOption, which shrinks
 * images whose longer edge exceeds 600 pixels and drops duplicates by a SHA-256 key. Setting
 * SelectedImage re-encodes the image into RawBytes and raises BytesChanged, except while
 * _isLoading is set by the load methods, so programmatic selection is not reported as a user
 * change. BrowseCommand adds a user-chosen file after size and decode checks, and ClearCommand
 * drops the selection.
 */
using System.Collections.Generic;
using Prism.Commands;
using Prism.Mvvm;

namespace FendeVio.Modules.Main.UI.Reporting
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Microsoft.Win32;
    using System.Security.Cryptography;
    using System.Windows;

    using FendeVio.Models;

    /// <summary>
    /// MVVM: logo selection lists, image sources, and byte array for persist (user-override / company / contacts / empty).
    /// </summary>
    public class ReportHeaderLogoViewModel : BindableBase
    {
        /// <summary>
        /// Checked only against file lengths in OnBrowse and the folder scan; byte arrays passed to
        /// LoadFrom or ApplyBytes are not size-checked.
        /// </summary>
        private const int MaxFileSizeBytes = 10 * 1024 * 1024; // 10MB
        /// <summary>
        /// Limit for the longer edge, e.g. a 1200x300 image is scaled by 0.5 to 600x150, while a
        /// 600x600 image is kept as is.
        /// </summary>
        private const int MaxLogoEdgePixels = 600;

        /// <summary>
        /// True only inside LoadFrom and ApplyBytes, where it stops the SelectedImage setter from
        /// raising BytesChanged.
        /// </summary>
        private bool _isLoading;
        private BitmapImage? _selectedImage;
        private byte[]? _rawBytes;
        /// <summary>
        /// Keyed by the Base64 SHA-256 of the stored (possibly downscaled) bytes; it is cleared
        /// together with Options, so each key maps to exactly one entry in Options.
        /// </summary>
        private readonly Dictionary<string, BitmapImage> _byHash = new Dictionary<string, BitmapImage>();

        private DelegateCommand? _browseCommand;
        private DelegateCommand? _clearCommand;

        public ObservableCollection<BitmapImage> Options { get; } = new ObservableCollection<BitmapImage>();

        /// <summary>Fires when a new logo byte array is selected or cleared outside of loading.</summary>
        public event Action<byte[]?>? BytesChanged;

        public BitmapImage? SelectedImage
        {
            get { return this._selectedImage; }

            set
            {
                // SetProperty returns false when the same instance is set again, so no re-encoding
                // and no event happen in that case.
                if (!this.SetProperty(ref this._selectedImage, value))
                {
                    return;
                }

                // RawBytes holds a PNG re-encoding of the image, not the source bytes, and is null
                // if encoding fails even though an image is selected.
                this.RawBytes = value == null ? null : GetBytesFromImage(value);
                this.RaisePropertyChanged(nameof(this.HasSelection));

                if (!this._isLoading)
                {
                    this.BytesChanged?.Invoke(this.RawBytes);
                }
            }
        }

        public byte[]? RawBytes
        {
            get { return this._rawBytes; }
            private set { this.SetProperty(ref this._rawBytes, value); }
        }

        public bool HasSelection => this._selectedImage != null;

        public DelegateCommand BrowseCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                return this._browseCommand ??= new DelegateCommand(this.OnBrowse);
            }
        }

        public DelegateCommand ClearCommand
        {
            get
            {
                return this._clearCommand ??= new DelegateCommand(this.OnClear);
            }
        }

        /// <summary>
        /// Populates <see cref="Options"/> from <paramref name="jobOverrideBytes"/>, the company logo, the contact logos and the Images folder, and selects <paramref name="jobOverrideBytes"/> if present, else blank.
        /// </summary>
        public void LoadFrom(byte[]? jobOverrideBytes, Contact? myCompany, IEnumerable<Contact?> jobContacts)
        {
            // The finally block resets the flag even if loading throws, so later user selections
            // raise BytesChanged again.
            this._isLoading = true;
            try
            {
                // Both collections are reset together so a previous job's logos do not linger or
                // count as duplicates.
                this.Options.Clear();
                this._byHash.Clear();

                BitmapImage? selected = null;

                if (jobOverrideBytes != null)
                {
                    // The override is added first, so it is the first option; if it cannot be
                    // decoded, selected stays null and nothing is picked.
                    BitmapImage? img = this.TryAddOption(jobOverrideBytes);
                    if (img != null)
                    {
                        selected = img;
                    }
                }

                if (myCompany?.Logo != null)
                {
                    this.TryAddOption(myCompany.Logo);
                }

                foreach (Contact? c in jobContacts)
                {
                    if (c?.Logo == null)
                    {
                        continue;
                    }

                    this.TryAddOption(c.Logo);
                }

                // Folder images are appended last; any that match an already added logo resolve to
                // the existing entry instead of a new option.
                this.AddOptionsFromImagesFolder();

                // With no usable override this selects null, clearing any previous selection
                // without raising BytesChanged.
                this.SelectedImage = selected;
            }
            finally
            {
                this._isLoading = false;
            }
        }

        /// <summary>Select the logo stored on the job's PrintSettings (null = none).</summary>
        public void ApplyBytes(byte[]? bytes)
        {
            this._isLoading = true;
            try
            {
                if (bytes == null)
                {
                    this.SelectedImage = null;
                    return;
                }

                // Bytes matching an existing option reuse that instance; undecodable bytes leave
                // the current selection unchanged.
                var img = this.TryAddOption(bytes);
                if (img != null)
                {
                    this.SelectedImage = img;
                }
            }
            finally
            {
                this._isLoading = false;
            }
        }

        private void OnClear()
        {
            this.SelectedImage = null;
        }

        private void OnBrowse()
        {
            // The folder is created if missing so it can serve as the dialog's starting directory.
            string imagesFolder = EnsureImagesFolder();

            var dlg = new OpenFileDialog
            {
                Title = "Select a logo image for the report header",
                Filter =
                    "All supported graphics|*.jpg;*.jpeg;*.png|" +
                    "JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg|" +
                    "PNG (*.png)|*.png",
                InitialDirectory = imagesFolder,
            };

            // ShowDialog returns a nullable bool, so both cancel and null end the browse.
            if (dlg.ShowDialog() != true)
            {
                return;
            }

            byte[] bytes;
            try
            {
                bytes = File.ReadAllBytes(dlg.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to read file: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The whole file is read before the size is checked.
            if (bytes.Length > MaxFileSizeBytes)
            {
                MessageBox.Show(
                    $"Image file is too large. Max size is {MaxFileSizeBytes / (1024 * 1024)} MB.",
                    "Invalid Image",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            var newImg = this.TryAddOption(bytes);
            if (newImg == null)
            {
                MessageBox.Show("Failed to load image. The file may be corrupted or in an unsupported format.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Not in a loading call, so this selection raises BytesChanged.
            this.SelectedImage = newImg;
        }

        private BitmapImage? TryAddOption(byte[] bytes)
        {
            // The hash is taken after downscaling, so duplicates are detected on the bytes
            // actually kept.
            var stored = DownscaleIfNeeded(bytes);
            string key = Convert.ToBase64String(SHA256.HashData(stored));
            // A duplicate returns the instance already in Options and adds nothing.
            if (this._byHash.TryGetValue(key, out var existing))
            {
                return existing;
            }

            var img = GetImageFromBytes(stored);
            // An undecodable image is neither cached nor listed.
            if (img == null)
            {
                return null;
            }

            this._byHash[key] = img;
            this.Options.Add(img);
            return img;
        }

        private static byte[] DownscaleIfNeeded(byte[] bytes)
        {
            try
            {
                using var stream = new MemoryStream(bytes);
                // OnLoad decodes during Create so the stream can be disposed at the end of the
                // method.
                BitmapFrame frame = BitmapFrame.Create(
                    stream,
                    BitmapCreateOptions.PreservePixelFormat,
                    BitmapCacheOption.OnLoad);

                int width = frame.PixelWidth;
                int height = frame.PixelHeight;
                int max = Math.Max(width, height);
                // Images within the limit are returned as the original bytes in their original
                // format, without re-encoding.
                if (max <= MaxLogoEdgePixels)
                {
                    return bytes;
                }

                // Same factor on both axes keeps the aspect ratio, e.g. 2400x800 gives 0.25 and a
                // 600x200 result.
                double scale = MaxLogoEdgePixels / (double)max;
                var transformed = new TransformedBitmap(frame, new ScaleTransform(scale, scale));
                // Downscaled images are always stored as PNG, whatever the input format was.
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(transformed));
                using var outStream = new MemoryStream();
                encoder.Save(outStream);
                return outStream.ToArray();
            }
            catch
            {
                // Any decode failure returns the input unchanged and leaves rejection to
                // GetImageFromBytes.
                return bytes;
            }
        }

        /// <summary>Scans the user Images folder and adds .jpg/.jpeg/.png files to <see cref="Options"/>.</summary>
        private void AddOptionsFromImagesFolder()
        {
            try
            {
                string folder = EnsureImagesFolder();
                if (!Directory.Exists(folder))
                {
                    return;
                }

                // All files are listed and then filtered by extension, case-insensitively, through
                // IsSupportedImageExtension.
                foreach (string path in Directory.GetFiles(folder, "*.*").Where(IsSupportedImageExtension))
                {
                    try
                    {
                        FileInfo fileInfo = new FileInfo(path);
                        // Oversized files are skipped silently here, unlike OnBrowse, which shows
                        // a warning.
                        if (fileInfo.Length > MaxFileSizeBytes)
                        {
                            continue;
                        }

                        byte[] bytes = File.ReadAllBytes(path);
                        // Undecodable files return null from TryAddOption and are simply not
                        // listed.
                        this.TryAddOption(bytes);
                    }
                    catch
                    {
                        // Skip unreadable files
                    }
                }
            }
            catch
            {
                // Skip if the Images folder is unavailable
            }
        }

        private static bool IsSupportedImageExtension(string path)
        {
            return path.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)
                || path.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase)
                || path.EndsWith(".png", StringComparison.OrdinalIgnoreCase);
        }

        private static string EnsureImagesFolder()
        {
            // Resolves to Documents\FendeVio\16\Images and is created on demand.
            string root = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "FendeVio",
                "16",
                "Images");
            // Exceptions from CreateDirectory propagate to the caller; the folder scan catches
            // them, OnBrowse does not.
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }
            return root;
        }

        /// <summary>Static image from raw bytes (files, company/contact logos).</summary>
        public static BitmapImage? GetImageFromBytes(byte[]? bytes)
        {
            if (bytes == null)
            {
                return null;
            }

            try
            {
                using var stream = new MemoryStream(bytes);
                BitmapImage image = new();
                image.BeginInit();
                // OnLoad reads the whole stream inside EndInit, so disposing the stream afterwards
                // does not affect the image.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                // Freezing makes the image immutable and usable from threads other than the one
                // that created it.
                image.Freeze();
                return image;
            }
            catch
            {
                // Corrupt or unsupported data yields null instead of an exception.
                return null;
            }
        }

        private static byte[]? GetBytesFromImage(BitmapImage image)
        {
            if (image is null)
            {
                return null;
            }

            try
            {
                // Always encodes as PNG, so RawBytes is PNG even when the option came from a JPEG.
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                using var stream = new MemoryStream();
                encoder.Save(stream);
                return stream.ToArray();
            }
            catch
            {
                return null;
            }
        }
    }
}
