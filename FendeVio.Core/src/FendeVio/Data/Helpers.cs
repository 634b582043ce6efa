/*
 * Converts images between WPF BitmapImage, GDI+ Bitmap and encoded byte arrays, resizes GDI+
 * images, and makes theme-specific transparent thumbnails of line drawings. Every conversion goes
 * through a MemoryStream: byte arrays are JPEG-encoded, and Bitmap to BitmapImage goes through
 * PNG. The thumbnail path edits raw BGRA pixels, encodes them as PNG and decodes them again with
 * ByteArrayToBitmapImage.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Drawing2D;
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Color.A' is unsupported on: 'ios', 'maccatalyst', 'tvos'
namespace FendeVio.Data
{
    public static class Helpers
    {
        public static byte[] BitmapImageToByteArray(BitmapImage imageIn)
        {
            byte[] data;
            // JPEG is lossy and has no alpha channel, so any transparency is lost in the bytes.
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(imageIn));
            using (MemoryStream ms = new MemoryStream())
            {
                encoder.Save(ms);
                data = ms.ToArray();
            }
            return data;
        }

        public static BitmapImage ByteArrayToBitmapImage(byte[] byteArrayIn)
        {
            using (var ms = new MemoryStream(byteArrayIn))
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads all pixels during EndInit, which is why the stream can be disposed
                // as the method returns. Unlike ToBitmapImage, the result is not frozen.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                return image;
            }
        }

        public static BitmapImage ToBitmapImage(this Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // PNG keeps the alpha channel. Save leaves the stream position at the end, so it
                // is rewound before decoding.
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                BitmapImage result = new BitmapImage();
                result.BeginInit();
                result.StreamSource = stream;
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.EndInit();
                // Freezing makes the image read-only and usable from threads other than the one
                // that created it.
                result.Freeze();
                return result;
            }
        }

        /// <summary>
        /// Stretches to exactly width by height with no aspect-ratio correction; the caller owns
        /// and disposes the returned Bitmap.
        /// </summary>
        public static Bitmap ResizeImage(System.Drawing.Image image, int width, int height)
        {

            var destRect = new System.Drawing.Rectangle(0, 0, width, height);
            var destImage = new Bitmap(width, height);

            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var graphic = Graphics.FromImage(destImage))
            {
                // SourceCopy replaces destination pixels, alpha included, instead of blending onto
                // them.
                graphic.CompositingMode = CompositingMode.SourceCopy;
                graphic.CompositingQuality = CompositingQuality.HighQuality;
                graphic.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphic.SmoothingMode = SmoothingMode.HighQuality;
                graphic.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new ImageAttributes())
                {
                    // Mirror-tiling the source at its edges keeps the bicubic filter from sampling
                    // empty pixels outside the image, which would leave a faint border.
                    wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                    graphic.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destImage;

        }

        /// <summary>
        /// For the light theme: a part drawing (dark lines on a light ground) keeps its lines on a
        /// transparent ground; each pixel's lightness becomes its transparency.
        /// </summary>
        public static BitmapImage ToTransparentThumbnail(this BitmapImage image) => TransparentThumbnail(image, false);

        /// <summary>
        /// For the dark theme: the lines become light on a transparent ground. Each pixel's colour
        /// is inverted and its lightness becomes its transparency.
        /// </summary>
        public static BitmapImage ToInvertedTransparentThumbnail(this BitmapImage image) => TransparentThumbnail(image, true);

        private static BitmapImage TransparentThumbnail(BitmapImage image, bool invert)
        {
            // Bgra32 fixes each pixel's bytes as blue, green, red, alpha, so with a stride of
            // width × 4 the rows carry no padding.
            var source = new FormatConvertedBitmap(image, System.Windows.Media.PixelFormats.Bgra32, null, 0);
            int stride = source.PixelWidth * 4;
            var pixels = new byte[stride * source.PixelHeight];
            source.CopyPixels(pixels, stride, 0);
            for (int i = 0; i < pixels.Length; i += 4)
            {
                // Weighted luma in integer maths, from 0 to 255. It is computed before inversion,
                // so transparency follows the original colour. White (255,255,255) gives 255 and
                // alpha 0; black gives 0 and keeps its alpha; grey 128 gives 128, and an alpha of
                // 255 becomes 255*127/255 = 127.
                int lightness = (pixels[i + 2] * 299 + pixels[i + 1] * 587 + pixels[i] * 114) / 1000;
                if (invert)
                {
                    pixels[i] = (byte)(255 - pixels[i]);
                    pixels[i + 1] = (byte)(255 - pixels[i + 1]);
                    pixels[i + 2] = (byte)(255 - pixels[i + 2]);
                }
                // The product is at most 255*255, well inside int range, and dividing by 255 keeps
                // the result within a byte.
                pixels[i + 3] = (byte)(pixels[i + 3] * (255 - lightness) / 255);
            }
            var inverted = BitmapSource.Create(source.PixelWidth, source.PixelHeight, image.DpiX, image.DpiY,
                System.Windows.Media.PixelFormats.Bgra32, null, pixels, stride);
            // Encoding and then decoding returns a BitmapImage, the same type the other converters
            // hand back.
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(inverted));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return ByteArrayToBitmapImage(stream.ToArray());
            }
        }
    }

}
