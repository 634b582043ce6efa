/*
 * Draws a row of small colored circles for a part's finishes inside a templated Panel named
 * PART_BubblesHost. PartFinishes lists the finishes on the part, and Finishes is the lookup that
 * supplies each finish's display color. Changing either property, or applying the template, clears
 * the panel and redraws it. At most four circles are drawn, and the rest are summarized by a "+N"
 * label placed before them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using FendeVio.Models;

namespace FendeVio.UI.Main.Controls
{
    [TemplatePart(Name = ELEMENT_NAME_BUBBLES_HOST, Type = typeof(RepeatButton))]
    public class PartFinishBubbles : Control
    {
        //xaml name
        private const string ELEMENT_NAME_BUBBLES_HOST = "PART_BubblesHost";

        public IReadOnlyDictionary<string, Finish> Finishes
        {
            get { return (IReadOnlyDictionary<string, Finish>)GetValue(FinishesProperty); }
            set { SetValue(FinishesProperty, value); }
        }

        public static readonly DependencyProperty FinishesProperty
            = DependencyProperty.Register("Finishes", typeof(IReadOnlyDictionary<string, Finish>), typeof(PartFinishBubbles),
                new FrameworkPropertyMetadata(OnFinishesChanged));
        /// <summary>
        /// Redraws only once the template has been applied. Before that the host is missing and
        /// Refresh returns without drawing.
        /// </summary>
        private static void OnFinishesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PartFinishBubbles)d).Refresh();
        }


        public IEnumerable<PartFinish> PartFinishes
        {
            get { return (IEnumerable<PartFinish>)GetValue(PartFinishesProperty); }
            set { SetValue(PartFinishesProperty, value); }
        }

        public static readonly DependencyProperty PartFinishesProperty
            = DependencyProperty.Register("PartFinishes", typeof(IEnumerable<PartFinish>), typeof(PartFinishBubbles),
                new FrameworkPropertyMetadata(OnPartFinishesChanged));

        private static void OnPartFinishesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PartFinishBubbles)?.Refresh();
        }

        static PartFinishBubbles()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PartFinishBubbles), new FrameworkPropertyMetadata(typeof(PartFinishBubbles)));
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The template part must be a Panel. Any other element type is treated as missing, and
            // nothing is drawn.
            var hostGrid = GetTemplateChild(ELEMENT_NAME_BUBBLES_HOST) as Panel;

            if (hostGrid == null)
            {
                return;
            }

            DrawFinishesToGrid(hostGrid);
        }

        internal void Refresh()
        {
            var hostGrid = GetTemplateChild(ELEMENT_NAME_BUBBLES_HOST) as Panel;

            if (hostGrid == null)
            {
                return;
            }

            DrawFinishesToGrid(hostGrid);
        }

        private void DrawFinishesToGrid(Panel hostGrid)
        {
            // Clearing first makes every redraw replace the previous bubbles, and leaves the panel
            // empty when the inputs below are missing.
            hostGrid.Children.Clear();

            if (PartFinishes != null && PartFinishes.Any() && Finishes != null)
            {
                // If no finish in the lookup has a display color, the panel stays empty even when
                // the part has finishes.
                if (Finishes.Any(f => f.Value.DisplayColor.HasValue))
                {
                    double xOffset = 0;

                    int others = 0;
                    int n = 1;
                    List<Color> partColors = new List<Color>();

                    foreach (var finish in PartFinishes)
                    {
                        if (finish != null)
                        {
                            // Once four colors are collected, every further non-null entry only
                            // adds to the overflow count, whether or not it has a color.
                            if (partColors.Count >= 4)
                            {
                                others++;
                                continue;
                            }

                            // Finish ids missing from the lookup are skipped without being
                            // counted, while known finishes without a color count as overflow.
                            if (Finishes.TryGetValue(finish.FinishId, out var existendFinish))
                            {
                                System.Drawing.Color? color = existendFinish.DisplayColor;

                                if (color == null)
                                {
                                    others++;
                                    continue;
                                }

                                System.Drawing.Color value = color.Value;
                                // Converts the System.Drawing color into the WPF Color the brush
                                // needs, keeping alpha.
                                partColors.Add(Color.FromArgb(value.A, value.R, value.G, value.B));
                            }
                        }
                    }

                    // The label appears only when at least one circle is drawn, so with no colored
                    // finishes the overflow count is not shown.
                    if (others > 0 && partColors.Count > 0)
                    {
                        var bulletsLabel = new Label()
                        {
                            Content = $"+{others}",
                            FontFamily = new System.Windows.Media.FontFamily("Calibri,Sans Serif"),
                            Margin = new Thickness(0),
                            Padding = new Thickness(0),
                            VerticalAlignment = VerticalAlignment.Center,
                        };

                        hostGrid.Children.Add(bulletsLabel);
                        // Shifts every circle a further 8 units left when the label is present.
                        xOffset = -8;
                    }

                    foreach (var color in partColors)
                    {
                        // Circle n is moved by n * -8 + xOffset, so the 15-wide circles overlap by
                        // about half. For example, six colored finishes give four circles and
                        // "+2", and the label shifts the circles to -16, -24, -32 and -40.
                        hostGrid.Children.Add(new Ellipse()
                        {
                            Width = 15,
                            Height = 15,
                            Fill = new SolidColorBrush(color),
                            Stroke = new SolidColorBrush(System.Windows.Media.Color.FromRgb(48, 48, 48)),
                            StrokeThickness = 2,
                            RenderTransform = new TranslateTransform(n * -8 + xOffset, 0)
                        });

                        n++;
                    }
                }
            }
        }
    }
}
