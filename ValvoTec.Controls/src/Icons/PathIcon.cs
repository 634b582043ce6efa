/*
 * Draws a vector icon picked from an enum, as a WPF control. Setting Kind runs a callback that
 * parses the matching path string into Data. The template, built in code by the static
 * constructor, is a single Path that takes Data and Foreground from the templated parent. Because
 * of that, the icon's colour follows Foreground, and its size defaults to 16×16 and scales
 * uniformly. Data can also be set directly, but the next change to Kind overwrites it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ValvoTec.Controls.Icons
{
    /// <summary>
    /// A small vector icon chosen by <see cref="Kind"/>, drawn in the control's Foreground.
    /// </summary>
    public class PathIcon : Control
    {
        /// <summary>
        /// The callback runs only when the value changes, so a new control left at None never fires
        /// it, and its Data stays null.
        /// </summary>
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register("Kind", typeof(PathIconKind),
            typeof(PathIcon), new PropertyMetadata(PathIconKind.None, OnKindChanged));

        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(Geometry),
            typeof(PathIcon), new PropertyMetadata(null));

        /// <summary>
        /// Overriding the default of TemplateProperty gives every PathIcon this template unless a
        /// style or local value supplies another one.
        /// </summary>
        static PathIcon()
        {
            var path = new FrameworkElementFactory(typeof(Path));
            // Uniform stretch scales the 24×24 path grid to fit the control's box while keeping
            // its aspect ratio; at the default 16×16 the scale factor is 16/24.
            path.SetValue(Shape.StretchProperty, Stretch.Uniform);
            path.SetBinding(Path.DataProperty, new System.Windows.Data.Binding(nameof(Data)) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            // Binding Fill to Foreground lets an inherited or styled Foreground colour the glyph
            // without any extra property.
            path.SetBinding(Shape.FillProperty, new System.Windows.Data.Binding(nameof(Foreground)) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            TemplateProperty.OverrideMetadata(typeof(PathIcon), new FrameworkPropertyMetadata(new ControlTemplate(typeof(PathIcon)) { VisualTree = path }));
            WidthProperty.OverrideMetadata(typeof(PathIcon), new FrameworkPropertyMetadata(16d));
            HeightProperty.OverrideMetadata(typeof(PathIcon), new FrameworkPropertyMetadata(16d));
        }

        public PathIconKind Kind
        {
            get => (PathIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        /// <summary>The geometry drawn; set from <see cref="Kind"/>.</summary>
        public Geometry Data
        {
            get => (Geometry)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        /// <summary>
        /// Replaces Data on every change of Kind, discarding any geometry that was set directly.
        /// </summary>
        private static void OnKindChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PathIcon)d).Data = GetGeometry((PathIconKind)e.NewValue);
        }

        /// <summary>Plain shapes on a 24×24 grid, one per kind.</summary>
        public static Geometry GetGeometry(PathIconKind kind)
        {
            // Kinds that share an arm draw the same shape. Any kind not listed falls to the last
            // arm, so it still draws a fallback outline, and None is the only kind that yields
            // null.
            string data = kind switch
            {
                PathIconKind.None => null,
                PathIconKind.AlertTriangle or PathIconKind.Warning => "M12,2 L23,21 L1,21 Z M11,9 L13,9 L13,15 L11,15 Z M11,17 L13,17 L13,19 L11,19 Z",
                PathIconKind.CircleAlert => "M12,2 A10,10 0 1 1 11.99,2 Z M11,7 L13,7 L13,13 L11,13 Z M11,15 L13,15 L13,17 L11,17 Z",
                PathIconKind.ArrowDownCircle => "M12,2 A10,10 0 1 1 11.99,2 Z M11,6 L13,6 L13,13 L16,13 L12,18 L8,13 L11,13 Z",
                PathIconKind.AcceptOne => "M9,16.2 L4.8,12 L3.4,13.4 L9,19 L21,7 L19.6,5.6 Z",
                PathIconKind.Lock or PathIconKind.LockOutline => "M6,10 L18,10 L18,22 L6,22 Z M8,10 L8,7 A4,4 0 0 1 16,7 L16,10 L14,10 L14,7 A2,2 0 0 0 10,7 L10,10 Z",
                PathIconKind.Unlock => "M6,10 L18,10 L18,22 L6,22 Z M8,10 L8,7 A4,4 0 0 1 16,7 L14,7 A2,2 0 0 0 10,7 L10,10 Z",
                PathIconKind.KeyOutline => "M7,10 A4,4 0 1 1 6.99,10 Z M10.5,13 L22,13 L22,16 L20,16 L20,14.5 L18,14.5 L18,16 L16,16 L16,14.5 L10.5,14.5 Z",
                PathIconKind.TableExport => "M3,3 L17,3 L17,9 L15,9 L15,5 L5,5 L5,19 L15,19 L15,15 L17,15 L17,21 L3,21 Z M5,9 L15,9 L15,10 L5,10 Z M12,11 L19,11 L19,8 L23,12 L19,16 L19,13 L12,13 Z",
                PathIconKind.UserList => "M7,4 A3,3 0 1 1 6.99,4 Z M1,16 A6,5 0 0 1 13,16 L13,18 L1,18 Z M15,6 L23,6 L23,8 L15,8 Z M15,10 L23,10 L23,12 L15,12 Z M15,14 L23,14 L23,16 L15,16 Z",
                PathIconKind.Drafting or PathIconKind.DraftingArchitecture => "M3,21 L12,3 L21,21 L19,21 L12,7 L5,21 Z M7,16 L17,16 L17,18 L7,18 Z",
                _ => "M4,4 L20,4 L20,20 L4,20 Z"
            };
            // Parses on each call, so every change of Kind yields a new Geometry; null is passed
            // through so a None icon draws nothing.
            return data == null ? null : Geometry.Parse(data);
        }
    }
}
