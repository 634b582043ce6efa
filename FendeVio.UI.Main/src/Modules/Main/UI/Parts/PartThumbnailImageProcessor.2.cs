/*
 * Turns an image file or a WPF BitmapSource into the PNG bytes of a 128 by 128 grayscale
 * thumbnail. Both entry points hand a GDI+ image to Process. Process scales the image to fit the
 * square while keeping its aspect ratio, centers it on a white canvas, converts the result to
 * grayscale and encodes it as PNG.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace FendeVio.Modules.Main.UI.Parts
{
    public static class PartThumbnailImageProcessor
    {
        public const int ThumbnailSize = 128;

        public static byte[] ProcessFromFile(string filePath)
        {
            // The using releases the image loaded from the file once the thumbnail bytes exist.
            using var source = Image.FromFile(filePath);
            return Process(source);
        }

        public static byte[] ProcessFromBitmapSource(BitmapSource bitmapSource)
        {
            using var sourceBitmap = FromBitmapSource(bitmapSource);
            return Process(sourceBitmap);
        }

        private static byte[] Process(Image source)
        {
            using var thumbnail = CreateGrayscaleThumbnail(source, ThumbnailSize, ThumbnailSize);
            return ToPngBytes(thumbnail);
        }

        private static Bitmap FromBitmapSource(BitmapSource bitmapSource)
        {
            // GDI+ cannot draw a WPF BitmapSource directly, so the bitmap goes through PNG
            // encoding in memory; the position is reset so that the Bitmap reads the encoded data
            // from its start.
            using var memoryStream = new MemoryStream();
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            encoder.Save(memoryStream);
            memoryStream.Position = 0;
            return new Bitmap(memoryStream);
        }

        private static Bitmap CreateGrayscaleThumbnail(Image source, int canvasWidth, int canvasHeight)
        {
            // The smaller scale factor makes the whole image fit. A 400 by 200 source gives
            // min(0.32, 0.64) = 0.32 and scales to 128 by 64, while a 64 by 32 source gives 2 and
            // is enlarged to 128 by 64.
            var ratio = Math.Min(
                (double)canvasWidth / source.Width,
                (double)canvasHeight / source.Height);

            // Max(1, ...) keeps a very thin image from rounding to a zero-size bitmap; a 1000 by 2
            // source would otherwise get a height of round(0.256) = 0.
            var scaledWidth = Math.Max(1, (int)Math.Round(source.Width * ratio));
            var scaledHeight = Math.Max(1, (int)Math.Round(source.Height * ratio));

            using var scaledBitmap = new Bitmap(scaledWidth, scaledHeight);
            using (var g = Graphics.FromImage(scaledBitmap))
            {
                // The white fill shows through transparent areas of the source.
                g.Clear(Color.White);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(source, 0, 0, scaledWidth, scaledHeight);
            }

            var centeredBitmap = new Bitmap(canvasWidth, canvasHeight);
            try
            {
                using (var g = Graphics.FromImage(centeredBitmap))
                {
                    g.Clear(Color.White);
                    // Integer division centers the scaled image; the 128 by 64 case gets offsets 0
                    // and 32, so 32 white rows lie above it and 32 below.
                    var offsetX = (canvasWidth - scaledWidth) / 2;
                    var offsetY = (canvasHeight - scaledHeight) / 2;
                    g.DrawImage(scaledBitmap, offsetX, offsetY, scaledWidth, scaledHeight);
                }

                // Converts the padded thumbnail to grayscale.
                return ToGrayscale(centeredBitmap);
            }
            finally
            {
                // The padded canvas can be freed here because ToGrayscale has already drawn it
                // into a separate new bitmap.
                centeredBitmap?.Dispose();
            }
        }

        private static Bitmap ToGrayscale(Bitmap source)
        {
            // The grayscale copy has the same size as the padded canvas, and the caller must
            // dispose it.
            var grayBitmap = new Bitmap(source.Width, source.Height);
            using var g = Graphics.FromImage(grayBitmap);

            // ColorMatrix (ITU-R BT.601 luma weights) multiplies each pixel's RGB
            // by the three columns below and sums the result into a single gray
            // value that is written back to all three RGB channels:
            //
            //   [ 0.299  0.299  0.299  0   0 ]
            //   [ 0.587  0.587  0.587  0   0 ]
            //   [ 0.114  0.114  0.114  0   0 ]
            //   [   0      0      0    1   0 ]
            //   [   0      0      0    0   1 ]
            //
            // Feeding this matrix into DrawImage's ImageAttributes tints the
            // whole source image during the draw call, turning it from full
            // color into grayscale without any per-pixel loop.
            var colorMatrix = new ColorMatrix(new[]
            {
                new[] { 0.299f, 0.299f, 0.299f, 0f, 0f },
                new[] { 0.587f, 0.587f, 0.587f, 0f, 0f },
                new[] { 0.114f, 0.114f, 0.114f, 0f, 0f },
                new[] { 0f,     0f,     0f,     1f, 0f },
                new[] { 0f,     0f,     0f,     0f, 1f }
            });

            using var imageAttributes = new ImageAttributes();
            imageAttributes.SetColorMatrix(colorMatrix);

            g.DrawImage(
                source,
                new Rectangle(0, 0, source.Width, source.Height),
                0, 0, source.Width, source.Height,
                GraphicsUnit.Pixel,
                imageAttributes);

            return grayBitmap;
        }

        private static byte[] ToPngBytes(Bitmap bitmap)
        {
            using var memoryStream = new MemoryStream();
            // The bitmap is encoded as PNG, so the returned array is a complete PNG file rather
            // than raw pixels.
            bitmap.Save(memoryStream, ImageFormat.Png);
            return memoryStream.ToArray();
        }
    }
}
