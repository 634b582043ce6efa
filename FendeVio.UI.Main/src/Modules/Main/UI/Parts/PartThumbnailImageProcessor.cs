/*
 * Turns an image file or a WPF BitmapSource into PNG bytes for a 128 by 128 grayscale thumbnail.
 * Both public entry points first produce a System.Drawing image and pass it to Process. Process
 * fits the image inside the square, centres it on a white canvas, converts the canvas to gray and
 * encodes the result as PNG. Each intermediate bitmap is disposed by its using declaration once
 * the next stage has drawn from it.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace FendeVio.Modules.Main.UI.Parts;

public static class PartThumbnailImageProcessor
{
    public const int ThumbnailSize = 128;

    public static byte[] ProcessFromFile(string filePath)
    {
        using Image source = Image.FromFile(filePath);
        return Process(source);
    }

    public static byte[] ProcessFromBitmapSource(BitmapSource bitmapSource)
    {
        using Bitmap source = FromBitmapSource(bitmapSource);
        return Process(source);
    }

    private static byte[] Process(Image source)
    {
        using Bitmap thumbnail = CreateGrayscaleThumbnail(source, ThumbnailSize, ThumbnailSize);
        return ToPngBytes(thumbnail);
    }

    private static Bitmap FromBitmapSource(BitmapSource bitmapSource)
    {
        using MemoryStream stream = new();
        PngBitmapEncoder encoder = new();
        encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
        encoder.Save(stream);
        stream.Position = 0;
        // The encoder leaves the stream positioned at its end, so the position goes back to zero
        // before the Bitmap reads it.
        return new Bitmap(stream);
    }

    private static Bitmap CreateGrayscaleThumbnail(Image source, int canvasWidth, int canvasHeight)
    {
        // The smaller ratio fits the whole image into the canvas, and images are shrunk or
        // enlarged until they touch two sides. For example, a 400 by 200 source gives a scale of
        // 0.32 and a 128 by 64 image, which is later drawn 32 pixels down.
        double scale = Math.Min((double)canvasWidth / source.Width,
            (double)canvasHeight / source.Height);
        // Max keeps a very thin image at least one pixel wide or high.
        int scaledWidth = Math.Max(1, (int)Math.Round(source.Width * scale));
        int scaledHeight = Math.Max(1, (int)Math.Round(source.Height * scale));

        using Bitmap scaled = new(scaledWidth, scaledHeight);
        using (Graphics graphics = Graphics.FromImage(scaled))
        {
            graphics.Clear(Color.White);
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            graphics.DrawImage(source, 0, 0, scaledWidth, scaledHeight);
        }

        using Bitmap canvas = new(canvasWidth, canvasHeight);
        using (Graphics graphics = Graphics.FromImage(canvas))
        {
            graphics.Clear(Color.White);
            int offsetX = (canvasWidth - scaledWidth) / 2;
            int offsetY = (canvasHeight - scaledHeight) / 2;
            graphics.DrawImage(scaled, offsetX, offsetY, scaledWidth, scaledHeight);
        }

        return ToGrayscale(canvas);
    }

    private static Bitmap ToGrayscale(Bitmap source)
    {
        Bitmap grayscale = new(source.Width, source.Height);

        using Graphics graphics = Graphics.FromImage(grayscale);
        // Rows are the input red, green, blue, alpha and offset. The first three columns each get
        // 0.299 R + 0.587 G + 0.114 B, so every pixel becomes that luma gray while alpha passes
        // through; for example, pure red becomes about 76.
        ColorMatrix matrix = new(new[]
        {
            new[] { 0.299f, 0.299f, 0.299f, 0f, 0f },
            new[] { 0.587f, 0.587f, 0.587f, 0f, 0f },
            new[] { 0.114f, 0.114f, 0.114f, 0f, 0f },
            new[] { 0f, 0f, 0f, 1f, 0f },
            new[] { 0f, 0f, 0f, 0f, 1f }
        });

        using ImageAttributes attributes = new();
        attributes.SetColorMatrix(matrix);

        graphics.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height), 0, 0,
            source.Width, source.Height, GraphicsUnit.Pixel, attributes);

        return grayscale;
    }

    private static byte[] ToPngBytes(Bitmap bitmap)
    {
        using MemoryStream stream = new();
        bitmap.Save(stream, ImageFormat.Png);
        return stream.ToArray();
    }
}
