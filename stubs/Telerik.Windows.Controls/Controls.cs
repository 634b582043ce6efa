// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): only the members this tree calls.
// Plain WPF controls; no Telerik theming or engine.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class RadButton : Button { }

    public class RadToggleButton : ToggleButton { }

    public class RadRadioButton : RadioButton { }

    public class RadListBox : ListBox { }

    public partial class RadWatermarkTextBox : TextBox
    {
        /// <summary>
        /// WatermarkContent is only stored here; nothing shows it while the box is empty, unlike
        /// Telerik.
        /// </summary>
        public static readonly DependencyProperty WatermarkContentProperty =
            DependencyProperty.Register(nameof(WatermarkContent), typeof(object), typeof(RadWatermarkTextBox));

        public object WatermarkContent
        {
            get => GetValue(WatermarkContentProperty);
            set => SetValue(WatermarkContentProperty, value);
        }
    }

    /// <summary>A font glyph, shown as its character in a TextBlock.</summary>
    public class RadGlyph : Control
    {
        public static readonly DependencyProperty GlyphProperty =
            DependencyProperty.Register(nameof(Glyph), typeof(string), typeof(RadGlyph), new PropertyMetadata(string.Empty));

        static RadGlyph()
        {
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(Glyph)) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            TemplateProperty.OverrideMetadata(typeof(RadGlyph), new FrameworkPropertyMetadata(new ControlTemplate(typeof(RadGlyph)) { VisualTree = text }));
        }

        public string Glyph
        {
            get => (string)GetValue(GlyphProperty);
            set => SetValue(GlyphProperty, value);
        }
    }

    /// <summary>A button that opens DropDownContent in a popup.</summary>
    public class RadDropDownButton : Button
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(RadDropDownButton),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly DependencyProperty DropDownContentProperty =
            DependencyProperty.Register(nameof(DropDownContent), typeof(object), typeof(RadDropDownButton));

        public static readonly DependencyProperty DropDownIndicatorVisibilityProperty =
            DependencyProperty.Register(nameof(DropDownIndicatorVisibility), typeof(Visibility), typeof(RadDropDownButton), new PropertyMetadata(Visibility.Visible));

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public object DropDownContent
        {
            get => GetValue(DropDownContentProperty);
            set => SetValue(DropDownContentProperty, value);
        }

        public Visibility DropDownIndicatorVisibility
        {
            get => (Visibility)GetValue(DropDownIndicatorVisibilityProperty);
            set => SetValue(DropDownIndicatorVisibilityProperty, value);
        }

        public event RoutedEventHandler DropDownOpened;

        public event RoutedEventHandler DropDownClosed;

        protected override void OnClick()
        {
            base.OnClick();
            // IsOpen only toggles and raises DropDownOpened or DropDownClosed; no popup shows
            // DropDownContent in this stub, unlike Telerik.
            if (DropDownContent != null)
            {
                IsOpen = !IsOpen;
            }
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (RadDropDownButton)d;
            if ((bool)e.NewValue)
            {
                button.DropDownOpened?.Invoke(button, new RoutedEventArgs());
            }
            else
            {
                button.DropDownClosed?.Invoke(button, new RoutedEventArgs());
            }
        }
    }

    /// <summary>Visual/logical tree look-ups.</summary>
    public static class ChildrenOfTypeExtensions
    {
        /// <summary>Every descendant of type T in the visual tree, depth first.</summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            if (element == null || !(element is Visual || element is System.Windows.Media.Media3D.Visual3D))
            {
                yield break;
            }

            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T match)
                {
                    yield return match;
                }

                foreach (var nested in child.ChildrenOfType<T>())
                {
                    yield return nested;
                }
            }
        }
    }

    public static class ParentOfTypeExtensions
    {
        /// <summary>The nearest ancestor of type T, through the visual tree, else the logical tree.</summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            var current = GetParent(element);
            while (current != null)
            {
                if (current is T match)
                {
                    return match;
                }
                current = GetParent(current);
            }
            return null;
        }

        public static IEnumerable<T> GetParents<T>(this DependencyObject element) where T : DependencyObject
        {
            var current = GetParent(element);
            while (current != null)
            {
                if (current is T match)
                {
                    yield return match;
                }
                current = GetParent(current);
            }
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element == null)
            {
                return null;
            }

            DependencyObject parent = null;
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                parent = VisualTreeHelper.GetParent(element);
            }
            return parent ?? LogicalTreeHelper.GetParent(element);
        }

        /// <summary>Every ancestor, nearest first.</summary>
        public static IEnumerable<DependencyObject> GetParents(this DependencyObject element)
        {
            var current = GetParent(element);
            while (current != null)
            {
                yield return current;
                current = GetParent(current);
            }
        }
    }
}
