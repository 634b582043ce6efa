using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace FendeVio.LocalCache
{
    /// <summary>
    /// Decodes stored thumbnail bytes (PNG/JPEG/GIF) into frozen bitmaps the views can show from
    /// any thread.
    /// </summary>
    public static class ThumbnailBitmapHelper
    {
        /// <summary>Decodes the bytes at the given pixel width; null when there are none or they do not decode.</summary>
        public static BitmapImage FromBytes(byte[] bytes, int decodePixelWidth)
        {
            if (bytes == null || bytes.Length == 0)
                return null;

            try
            {
                return Decode(bytes, decodePixelWidth);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Decodes the bytes, scaled down to the given width when the picture is wider; a narrower
        /// picture keeps its size. Null when there are no bytes.
        /// </summary>
        public static BitmapImage FromBytesConstrainWidth(byte[] bytes, int maxPixelWidth)
        {
            if (bytes == null || bytes.Length == 0)
                return null;

            using (var stream = new MemoryStream(bytes))
            {
                var frame = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                return Decode(bytes, frame.PixelWidth > maxPixelWidth ? maxPixelWidth : 0);
            }
        }

        private static BitmapImage Decode(byte[] bytes, int decodePixelWidth)
        {
            using (var stream = new MemoryStream(bytes))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                if (decodePixelWidth > 0)
                    image.DecodePixelWidth = decodePixelWidth;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
