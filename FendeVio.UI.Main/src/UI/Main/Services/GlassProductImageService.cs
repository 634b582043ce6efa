using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using FendeVio.Models;

namespace FendeVio.UI.Main.Services;

// IGlassProductImageService: one copy builds, in IGlassProductImageService.cs.

public class GlassProductImageService : IGlassProductImageService
{
    private readonly GlassProductDrawingService _drawingService;
    private DrawingBitmapGeneratorView window;
    private readonly object _windowLock = new object();

    public GlassProductImageService()
    {
        _drawingService = new GlassProductDrawingService();
    }

    /// <summary>
    /// Only products with explicit layers are rendered, so products without a makeup get no image
    /// in the result.
    /// </summary>
    public Task<Dictionary<string, Image>> GenerateGlassProductImages(
        IEnumerable<GlassProduct> glassProducts, bool isMetric)
    {
        var images = new Dictionary<string, Image>();

        var productsWithDetailedMakeup = glassProducts
            .Where(gp => gp.Layers != null && gp.Layers.Count > 0)
            .ToList();

        if (productsWithDetailedMakeup.Count == 0)
        {
            return Task.FromResult(images);
        }

        var tcs = new TaskCompletionSource<Dictionary<string, Image>>();
        Exception? threadException = null;
        var windowCreatedEvent = new ManualResetEventSlim(false);

        // The work runs on its own STA thread with its own dispatcher because WPF windows need STA
        // and a message loop. The returned task completes from that thread.
        var thread = new Thread(() =>
        {
            lock (_windowLock)
            try
            {
                // Hidden window that hosts the design control used for image generation.
                window = new DrawingBitmapGeneratorView();
                window.ShowInTaskbar = false;
                window.Visibility = Visibility.Hidden;

                // Subscribe to Loaded event instead of using dispatcher
                window.Loaded += (s, e) =>
                {
                    try
                    {
                        _drawingService.SetupDesign(window.DesignControl, isMetric: isMetric, measurementDisplayFormat: "Fractional");

                        // Queue the work asynchronously to let UI finish rendering
                        window.Dispatcher.InvokeAsync(() =>
                        {
                            try
                            {
                                tcs.SetResult(GenerateImages(productsWithDetailedMakeup));
                            }
                            catch (Exception ex)
                            {
                                tcs.SetException(new Exception("Error generating glass product images", ex));
                            }
                            window.Close();
                            window = null;
                            Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                        });
                    }
                    catch (Exception ex)
                    {
                        // A failure here is recorded and completes the task with the error.
                        threadException = ex;
                        tcs.SetException(new Exception("Error generating glass product images", ex));
                        window.Close();
                        window = null;
                        Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                    }
                };

                // Show the window (required for Eyeshot to initialize rendering context).
                // We're using a Hidden window because image generation should not be shown to the user.
                // We're using this trick to decrease the amount of drawing to the screen
                window.Show();
            }
            catch (Exception ex)
            {
                threadException = ex;
                tcs.SetException(new Exception("Error creating image generation window in the background.", ex));
                Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
            }
            finally
            {
                // This runs even after an error; the thread's message loop ends once shutdown
                // is requested.
                Dispatcher.Run();
            }

        });

        //Must be STA
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();

        return tcs.Task;
    }

    /// <summary>
    /// This must run on the window's thread after Loaded. A product id that appears twice keeps the
    /// later image.
    /// </summary>
    public Dictionary<string, Image> GenerateImages(List<GlassProduct> productsWithDetailedMakeup)
    {
        if (window == null)
        {
            throw new InvalidOperationException("window for generating images not yet set.");
        }

        Dictionary<string, Image> images = new Dictionary<string, Image>();
        foreach (GlassProduct glassProduct in productsWithDetailedMakeup)
        {
            _drawingService.DrawProduct(window.DesignControl, glassProduct);
            
            // Change this to adjust the thumbnail image resolution
            Image image = _drawingService.GenerateThumbnailBytes(window.DesignControl, 512, 256);
            images[glassProduct.Id] = image;
        }

        return images;
    }
}
