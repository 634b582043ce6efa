/*
 * Renders elevation drawings to thumbnail bitmaps without showing anything on screen.
 * GenerateElevationImages starts a dedicated STA thread that creates an off-screen window. The
 * window's Loaded event prepares its Eyeshot design and then queues DrawAllElevations on the same
 * dispatcher. DrawAllElevations rebuilds each elevation's entities, keeps only proposal-eligible
 * layers, renders a thumbnail and passes it through EraseDetachedBottomLine, which whitens a thin
 * bottom line separated from the drawing by a blank gap. The window field is shared between the
 * thread's callbacks and the drawing code, and closing the window shuts down the dispatcher so the
 * thread can end.
 */
using devDept.Eyeshot.Control;
using devDept.Geometry;
using System.Linq;
using System.Threading.Tasks;
using Job = FendeVio.Models.Job;
using RoamingDrawingSettings = FendeVio.Models.RoamingDrawingSettings;
using Color = System.Drawing.Color;
using Entity = devDept.Eyeshot.Entities.Entity;
using System.Drawing;
using System.Windows;
using FendeVio.Core.Drawing;
using devDept.Eyeshot;
using System.Collections.Generic;
using System;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Threading;
using FendeVio.Core.Metadata;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.Services.Drawings;

namespace FendeVio.UI.Main.Services
{
    public class ElevationImageService : IElevationImageService
    {
        /// <summary>
        /// Pixel size of every thumbnail passed to the renderer; all elevations share it.
        /// </summary>
        private const int thumbnailWidth = 768;
        private const int thumbnailHeight = 576;

        private readonly DrawingService _drawingService = new DrawingService();  // Instantiate needed services
        private readonly GlassProductDrawingService _bitmapRenderer = new GlassProductDrawingService();

        /// <summary>
        /// Set on the STA thread before Show and read by DrawAllElevations, which throws if it is
        /// null; it is reset to null after each run.
        /// </summary>
        private DrawingBitmapGeneratorView? window;
        /// <summary>
        /// The thread takes this lock before creating the window and keeps it through
        /// Dispatcher.Run, so overlapping calls run one after another instead of sharing the window
        /// field.
        /// </summary>
        private readonly object _windowLock = new object();

        /// <summary>
        /// Generates all required elevation images in a hidden, off-screen window on a background STA thread.
        /// </summary>
        /// <param name="elevationMetadatas">The minimal JSON-based data needed to regenerate the drawing.</param>
        /// <param name="isMetric">Whether to draw the metric dimension strings.</param>
        /// <param name="job">The current job.</param>
        /// <param name="drawingSettings">Drawing settings.</param>
        /// <param name="glassTypeColors">Dictionary of Glass Type colors.</param>
        public Task<Dictionary<string, Image>> GenerateElevationImages(IEnumerable<ElevationMetadata> elevationMetadatas,
            bool isMetric, Job job, RoamingDrawingSettings drawingSettings, Dictionary<string, Color> glassTypeColors)
        {
            // Materialized once so the count check and the later drawing loop read the same items;
            // an empty input returns an already completed task with an empty dictionary and starts
            // no thread.
            var metadatas = elevationMetadatas.ToList();
            if (metadatas.Count == 0)
                return Task.FromResult(new Dictionary<string, Image>());

            // RunContinuationsAsynchronously keeps awaiting code from running inline on the STA
            // thread when the result is set inside the dispatcher.
            var tcs = new TaskCompletionSource<Dictionary<string, Image>>(TaskCreationOptions.RunContinuationsAsynchronously);
            var thread = new Thread(() =>
            {
                // The lock covers the whole try block, including the blocking Dispatcher.Run
                // below, and is released only when the dispatcher shuts down.
                lock (_windowLock)
                try
                {
                    // Placed far off-screen, borderless, not activated and not in the taskbar, so
                    // it can load and render while staying out of sight.
                    window = new DrawingBitmapGeneratorView
                    {
                        ShowInTaskbar = false,
                        WindowStyle = WindowStyle.None,
                        ShowActivated = false,
                        Left = -10000,
                        Top = -10000
                    };
                    // Runs on this thread, so CurrentDispatcher is the window's dispatcher.
                    // Shutting it down ends Dispatcher.Run below and lets the thread finish.
                    window.Closed += (_, _) => Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                    window.Loaded += (_, _) =>
                    {
                        try
                        {
                            // Runs only after Loaded, once the design control exists; it clears
                            // blocks and layers before adding the shared line types and blocks.
                            SetupDesign(window.DesignControl);
                            // Use InvokeAsync so no further dispatcher code blocks this dispatcher
                            window.Dispatcher.InvokeAsync(() =>
                            {
                                try
                                {
                                    // TrySet is used because several paths can complete the task;
                                    // only the first result or exception counts.
                                    tcs.TrySetResult(DrawAllElevations(metadatas, isMetric, job, drawingSettings, glassTypeColors));
                                }
                                catch (System.Exception ex)
                                {
                                    tcs.TrySetException(new Exception("Error generating elevation images", ex));
                                }
                                finally
                                {
                                    // Closing in finally raises Closed, which stops the dispatcher
                                    // whether drawing succeeded or failed; without it the thread
                                    // would pump messages forever.
                                    window?.Close();
                                    window = null;
                                }
                            });
                        }
                        catch (System.Exception ex)
                        {
                            // If setup fails, the drawing step is never queued, so the window is
                            // closed here to stop the dispatcher.
                            tcs.TrySetException(new Exception("Error setting up the elevation image generation window.", ex));
                            window?.Close();
                            window = null;
                        }
                    };
                    window.Show();
                    // Blocks this thread, processing Loaded, the queued drawing work and Close
                    // until the Closed handler shuts the dispatcher down.
                    Dispatcher.Run();
                }
                catch (System.Exception ex)
                {
                    // Catches exceptions thrown while constructing or showing the window.
                    tcs.TrySetException(new Exception("Error creating image generation window in the background.", ex));
                }
            });
            // WPF windows require a single-threaded apartment; IsBackground keeps the thread from
            // holding the process open.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            return tcs.Task;
        }

        private void SetupDesign(Design design)
        {
            // Clear and initialize workspaces
            design.Blocks.Clear();
            // Clearing first matters because the later helpers add line types, blocks and layers
            // by name.
            design.Layers.Clear(); // Clear layers to avoid duplicates if control is reused
            
            // Initialize line types and hatch patterns
            DrawingHelpers.SetLineTypes(design.LineTypes, design.HatchPatterns, 1.0f);
            
            // Setup design parameters
            DrawingHelpers.AddGlassReflectionBlock(design.Blocks);
            DrawingHelpers.AddDoorHandleBlock(design.Blocks);
            DrawingHelpers.AddDirectionArrowBlock(design.Blocks, false);

            // All elevation images are viewed from the same camera orientation, set once here.
            design.Camera.Rotation = (Quaternion)viewType.Left;
        }

        /// <summary>
        /// Create the core part of the elevation's drawing off-screen and invoke the bitmap generation.
        /// </summary>
        /// <returns>Image keyed by ElevationID, as expected by proposal rendering service.</returns>
        private Dictionary<string, Image> DrawAllElevations(List<ElevationMetadata> elevationMetadatas,
                                                            bool isMetric,
                                                            Job job,
                                                            RoamingDrawingSettings drawingSettings,
                                                            Dictionary<string, Color> glassTypeColors)
        {
            // Valid only when called from the window's own dispatcher after it has been created
            // and loaded.
            if (window == null)
            {
                throw new InvalidOperationException("window for generating images not yet set.");
            }

            // Add FendeVio layers
            DrawingHelpers.AddLayers(window.DesignControl.Layers, drawingSettings);

            // Must follow AddLayers: contrast colors are applied only to layers that already
            // exist.
            ApplyProposalContrastColors(window.DesignControl.Layers);

            // Generate image for each elevation using proposal-specific visibility rules and write that to memory bitmap.
            var images = new Dictionary<string, Image>();
            // Each elevation reuses the same design control, so entities are cleared first; a
            // repeated ElevationId overwrites the earlier image, so the last one wins.
            foreach (var elevationMetadata in elevationMetadatas)
            {
                window.DesignControl.Entities.Clear();

                // Generate the entities for the drawing without showing panel type callouts
                window.DesignControl.Entities.AddRange(
                    _drawingService.GenerateDrawing(
                        elevationMetadata,
                        isMetric,
                        job,
                        drawingSettings,
                        glassTypeColors,
                        false)
                    .Where(e => IsProposalImageEntity(e, window.DesignControl.Layers)));

                // After adding entities, ensure they're regenerated with the correct layer visibility
                window.DesignControl.Entities.Regen();

                // Zooming to fit after Regen frames the newly generated entities; Invalidate marks
                // the control for redraw before the thumbnail is captured.
                window.DesignControl.ZoomFit();
                window.DesignControl.Invalidate();

                // Generate a thumbnail image
                var transparentBg = true;
                var image = _bitmapRenderer.GenerateThumbnailBytes(window.DesignControl, thumbnailWidth, thumbnailHeight, transparentBg);
                // The cleanup works on the rendered bitmap, so every stored image has been through
                // EraseDetachedBottomLine.
                images[elevationMetadata.ElevationId] = EraseDetachedBottomLine(image);
            }

            return images;
        }

        /// <summary>
        /// Ordinal comparison means names must match exactly, including case.
        /// </summary>
        private static readonly HashSet<string> NeverInProposal =
            new(StringComparer.Ordinal)
            {
                "WBP_Note",
                "WBP_CoverPage",
                "DEBUG"
            };

        /// <summary>
        /// Layer colors overridden for proposal images; all other layers keep their drawing colors.
        /// </summary>
        private static readonly Dictionary<string, Color> ProposalContrastColors =
            new(StringComparer.Ordinal)
            {
                ["WBP_Frame"] = Color.Black, // Frame

                ["WBP_Stop"] = Color.Black,
                ["WBP_Stop_Hidden"] = Color.Black,

                ["WBP_Adaptor"] = Color.Black,
                ["WBP_BackMember"] = Color.Black,
                ["WBP_PressurePlates"] = Color.Black,
                ["WBP_FaceCovers"] = Color.Black,
                ["WBP_HiddenFragments"] = Color.Black,

                ["WBP_Door"] = Color.Black, // Door
                ["WBP_DoorSwing"] = Color.Black,

                ["WBP_OperableWindow"] = Color.Black, // Operable Window
                ["WBP_OperableWindowSwing"] = Color.HotPink,

                ["WBP_Dimensions"] = Color.Black, // Dimensions

                ["WBP_Caulk"] = Color.Black,

                ["WBP_Receptors"] = Color.Black,
            };

        /// <summary>
        /// Proposal elevation images keep only entities on visible, exportable layers,
        /// excluding the notes, cover page and debug layers.
        /// </summary>
        private static bool IsProposalImageEntity(Entity e, LayerKeyedCollection layers)
        {
            // Contains is checked before the indexer so entities on unknown layers are dropped.
            // Contrast layers pass the visibility test because ApplyProposalContrastColors sets
            // them visible, but they still need to be exportable.
            return !NeverInProposal.Contains(e.LayerName)
                   && layers.Contains(e.LayerName)
                   && layers[e.LayerName].Visible
                   && layers[e.LayerName].Exportable;
        }

        /// <summary>
        /// Forces each listed layer to its proposal color and makes it visible, even if the drawing
        /// settings hid it; names that are missing are skipped.
        /// </summary>
        private static void ApplyProposalContrastColors(LayerKeyedCollection layers)
        {
            foreach (var (layerName, proposalColor) in ProposalContrastColors)
            {
                if (!layers.Contains(layerName))
                    continue;

                layers[layerName].Color = proposalColor;
                layers[layerName].Visible = true;
            }
        }

        /// <summary>
        /// Changes the bitmap in place and returns the same instance. A non-Bitmap image, a blank
        /// image, no detected line or any exception returns the source unchanged.
        /// </summary>
        private static Image EraseDetachedBottomLine(Image source)
        {
            if (source is not Bitmap bitmap)
                return source;

            try
            {
                if (!TryFindContentBounds(bitmap, out var bounds))
                    return source;

                // Find a thin line at the bottom separated from the drawing by a white gap.
                var visibleBounds = StripDetachedBottomLine(bitmap, bounds);
                if (visibleBounds.Height >= bounds.Height)
                    return source;

                // Paints white from the top of the gap down to the bottom of the content, covering
                // both the gap and the line across the full content width.
                using var graphics = Graphics.FromImage(bitmap);
                graphics.FillRectangle(
                    Brushes.White,
                    bounds.X,
                    visibleBounds.Bottom,
                    bounds.Width,
                    bounds.Bottom - visibleBounds.Bottom);
                return bitmap;
            }
            catch
            {
                return source;
            }
        }

        /// <summary>
        /// Scans every pixel with GetPixel and tracks the extremes of ink pixels. With no ink,
        /// right stays -1 below left, so it returns false. Example: ink only at (10,20) and (30,50)
        /// gives X=10, Y=20, Width=21, Height=31 and Bottom=51, because right and bottom are made
        /// exclusive by +1.
        /// </summary>
        private static bool TryFindContentBounds(Bitmap bitmap, out Rectangle bounds)
        {
            var left = bitmap.Width;
            var top = bitmap.Height;
            var right = -1;
            var bottom = -1;

            for (var y = 0; y < bitmap.Height; y++)
            {
                for (var x = 0; x < bitmap.Width; x++)
                {
                    var pixel = bitmap.GetPixel(x, y);
                    if (!IsInk(pixel))
                        continue;

                    left = Math.Min(left, x);
                    top = Math.Min(top, y);
                    right = Math.Max(right, x);
                    bottom = Math.Max(bottom, y);
                }
            }

            if (right < left || bottom < top)
            {
                bounds = Rectangle.Empty;
                return false;
            }

            bounds = Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
            return true;
        }

        /// <summary>
        /// Walks up from the last ink row through at most 4 non-white rows to find the line, then
        /// counts up to 4 mostly white rows above it. Example: bounds Y=20, Bottom=51; rows 50 and
        /// 49 have ink and row 48 is white, so lineTop=49. Rows 48 to 46 are white and row 45 has
        /// ink, so gapRows=3 and the result is Height 49-3-20=26, Bottom=46.
        /// </summary>
        private static Rectangle StripDetachedBottomLine(Bitmap bitmap, Rectangle bounds)
        {
            // Content of 6 rows or fewer is too short to hold a line, a gap and a drawing, so it
            // is kept whole.
            if (bounds.Height <= 6)
                return bounds;

            const int maxBottomRowsToErase = 4;
            var bottomInk = bounds.Bottom - 1;
            var lineTop = bottomInk;
            for (var y = bottomInk; y >= bounds.Top && bottomInk - y < maxBottomRowsToErase; y--)
            {
                if (IsMostlyWhiteRow(bitmap, bounds, y))
                    break;

                lineTop = y;
            }

            var lineHeight = bottomInk - lineTop + 1;
            if (lineHeight is <= 0 or > maxBottomRowsToErase)
                return bounds;

            var gapRows = 0;
            for (var y = lineTop - 1; y >= bounds.Top && gapRows < maxBottomRowsToErase; gapRows++, y--)
            {
                if (!IsMostlyWhiteRow(bitmap, bounds, y))
                    break;
            }

            // A single white row is not treated as separation; at least two are needed. The
            // returned bottom is the top of the counted gap.
            return gapRows >= 2
                ? new Rectangle(bounds.X, bounds.Y, bounds.Width, lineTop - gapRows - bounds.Y)
                : bounds;
        }

        /// <summary>
        /// A row counts as white when its ink pixels are under 1% of the width. Example: width 300
        /// allows 2 ink pixels (200&lt;300), but 3 gives 300, which is not below 300. Math.Max
        /// keeps a zero width from making every row non-white.
        /// </summary>
        private static bool IsMostlyWhiteRow(Bitmap bitmap, Rectangle bounds, int y)
        {
            var inkCount = 0;
            for (var x = bounds.Left; x < bounds.Right; x++)
            {
                if (IsInk(bitmap.GetPixel(x, y)))
                    inkCount++;
            }

            return inkCount * 100 < Math.Max(1, bounds.Width);
        }

        /// <summary>
        /// Nearly transparent pixels (alpha below 16) and pixels with every channel at 245 or above
        /// count as background, so both transparent and near-white areas are ignored.
        /// </summary>
        private static bool IsInk(Color pixel) =>
            pixel.A >= 16 && (pixel.R < 245 || pixel.G < 245 || pixel.B < 245);
    }
}
