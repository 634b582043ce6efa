using System.Windows;

namespace FendeVio.Modules.Main.UI.Editor.MenuSearch
{
    /// <summary>
    /// What the editor's menu search indexes on a declared menu item: its path in the menu
    /// ("Item/Add Item") and its order among its siblings. Search keywords sit in the item's
    /// resources under <see cref="KeywordsResourceKey"/>.
    /// </summary>
    public static class MenuSearch
    {
        /// <summary>The resource key the XAML gives an item's <see cref="MenuSearchKeywords"/>.</summary>
        public const string KeywordsResourceKey = "menuSearch:MenuSearch.Keywords";

        public static readonly DependencyProperty MenuPathProperty = DependencyProperty.RegisterAttached(
            "MenuPath", typeof(string), typeof(MenuSearch), new PropertyMetadata(null));

        public static readonly DependencyProperty SortOrderProperty = DependencyProperty.RegisterAttached(
            "SortOrder", typeof(int), typeof(MenuSearch), new PropertyMetadata(0));

        public static string GetMenuPath(DependencyObject element) => (string)element.GetValue(MenuPathProperty);

        public static void SetMenuPath(DependencyObject element, string value) => element.SetValue(MenuPathProperty, value);

        public static int GetSortOrder(DependencyObject element) => (int)element.GetValue(SortOrderProperty);

        public static void SetSortOrder(DependencyObject element, int value) => element.SetValue(SortOrderProperty, value);
    }

    /// <summary>Space-separated search keywords of a menu item, declared in its resources.</summary>
    public class MenuSearchKeywords
    {
        public string Value { get; set; }
    }
}
