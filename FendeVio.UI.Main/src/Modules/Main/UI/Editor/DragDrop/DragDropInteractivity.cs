using System.Windows;

namespace FendeVio.Modules.Main.UI.Editor.DragDrop
{
    /// <summary>
    /// Marks the editor's tool panes that the user may drag to another dock position, and the
    /// pane group ("TopLeft", "MiddleLeft", "BottomLeft") each started in.
    /// </summary>
    public static class DragDropInteractivity
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled", typeof(bool), typeof(DragDropInteractivity), new PropertyMetadata(false));

        public static readonly DependencyProperty OriginPaneProperty = DependencyProperty.RegisterAttached(
            "OriginPane", typeof(string), typeof(DragDropInteractivity), new PropertyMetadata(null));

        public static bool GetIsEnabled(DependencyObject element) => (bool)element.GetValue(IsEnabledProperty);

        public static void SetIsEnabled(DependencyObject element, bool value) => element.SetValue(IsEnabledProperty, value);

        public static string GetOriginPane(DependencyObject element) => (string)element.GetValue(OriginPaneProperty);

        public static void SetOriginPane(DependencyObject element, string value) => element.SetValue(OriginPaneProperty, value);
    }
}
