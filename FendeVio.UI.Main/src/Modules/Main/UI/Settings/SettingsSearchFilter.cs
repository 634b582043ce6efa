/*
 * Hides setting rows that do not match a filter string set as FilterText on a root element.
 * Changes are debounced by a per-root DispatcherTimer, and then every Expander in the root's
 * logical tree is processed. The rows are the direct children of the first Grid inside each
 * Expander. A row matches when the filter appears, case-insensitively, in its first text, first
 * string label or Tags. While the filter is active, Expanders are forced open and sections with no
 * match are collapsed. Before any override, the original Visibility and IsExpanded, as binding or
 * local value, are cached in private attached properties and written back when the filter is
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace FendeVio.Modules.Main.UI.Settings
{
    /// <summary>
    /// Settings page search filters that hide/show setting rows by filter text and optional
    /// semicolon-separated <see cref="TagsProperty"/>. Expanders whose filtered rows are all hidden are
    /// hidden; matching rows inside expanders are shown. Keyword synonyms belong in the Tags string.
    /// </summary>
    public static class SettingsSearchFilter
    {
        /// <summary>
        /// Set on the root element; its change callback is the only entry point that starts
        /// filtering. The empty default means no filter is active.
        /// </summary>
        public static readonly DependencyProperty FilterTextProperty = DependencyProperty.RegisterAttached(
            "FilterText",
            typeof(string),
            typeof(SettingsSearchFilter),
            new PropertyMetadata(string.Empty, OnFilterTextChanged));

        /// <summary>
        /// Tags has no change callback, so editing Tags alone does not re-run the filter until the
        /// filter text changes or the root loads again.
        /// </summary>
        public static readonly DependencyProperty TagsProperty = DependencyProperty.RegisterAttached(
            "Tags",
            typeof(string),
            typeof(SettingsSearchFilter),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// Makes sure the Loaded and Unloaded handlers are attached only once per root, not on
        /// every keystroke.
        /// </summary>
        private static readonly DependencyProperty IsRegisteredProperty = DependencyProperty.RegisterAttached(
            "IsRegistered",
            typeof(bool),
            typeof(SettingsSearchFilter),
            new PropertyMetadata(false));

        /// <summary>
        /// Visibility baseline is kept as a cached binding, a cached local value, or neither. The
        /// separate flag tells "cached, with nothing local to restore" apart from "never
        /// overridden".
        /// </summary>
        private static readonly DependencyProperty CachedVisibilityBindingProperty = DependencyProperty.RegisterAttached(
            "CachedVisibilityBinding",
            typeof(BindingBase),
            typeof(SettingsSearchFilter),
            new PropertyMetadata(null));

        private static readonly DependencyProperty CachedVisibilityLocalProperty = DependencyProperty.RegisterAttached(
            "CachedVisibilityLocal",
            typeof(object),
            typeof(SettingsSearchFilter),
            new PropertyMetadata(null));

        private static readonly DependencyProperty IsVisibilityCachedProperty = DependencyProperty.RegisterAttached(
            "IsVisibilityCached",
            typeof(bool),
            typeof(SettingsSearchFilter),
            new PropertyMetadata(false));

        /// <summary>
        /// The same caching scheme as for Visibility, applied to Expander.IsExpanded.
        /// </summary>
        private static readonly DependencyProperty CachedIsExpandedBindingProperty = DependencyProperty.RegisterAttached(
            "CachedIsExpandedBinding",
            typeof(BindingBase),
            typeof(SettingsSearchFilter),
            new PropertyMetadata(null));

        private static readonly DependencyProperty CachedIsExpandedLocalProperty = DependencyProperty.RegisterAttached(
            "CachedIsExpandedLocal",
            typeof(object),
            typeof(SettingsSearchFilter),
            new PropertyMetadata(null));

        private static readonly DependencyProperty IsIsExpandedCachedProperty = DependencyProperty.RegisterAttached(
            "IsIsExpandedCached",
            typeof(bool),
            typeof(SettingsSearchFilter),
            new PropertyMetadata(false));

        /// <summary>
        /// The timer is stored on the root itself, so each filtered page debounces on its own.
        /// </summary>
        private static readonly DependencyProperty DebounceTimerProperty = DependencyProperty.RegisterAttached(
            "DebounceTimer",
            typeof(DispatcherTimer),
            typeof(SettingsSearchFilter),
            new PropertyMetadata(null));

        /// <summary>
        /// Example: typing "saw" at 50 ms per key restarts the timer twice, so the filter runs
        /// once, 120 ms after the final "w".
        /// </summary>
        private static readonly TimeSpan DebounceDelay = TimeSpan.FromMilliseconds(120);

        public static string GetFilterText(DependencyObject obj) =>
            obj.GetValue(FilterTextProperty) as string ?? string.Empty;

        public static void SetFilterText(DependencyObject obj, string value) =>
            obj.SetValue(FilterTextProperty, value);

        private static void OnFilterTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Roots that are not FrameworkElements are ignored, because the Loaded and Unloaded
            // events are needed.
            if (d is not FrameworkElement root) return;
            EnsureRegistered(root);
            ScheduleApply(root);
        }

        public static string GetTags(DependencyObject obj) =>
            obj.GetValue(TagsProperty) as string ?? string.Empty;

        public static void SetTags(DependencyObject obj, string value) =>
            obj.SetValue(TagsProperty, value);

        private static void EnsureRegistered(FrameworkElement root)
        {
            if ((bool)root.GetValue(IsRegisteredProperty))
            {
                return;
            }

            root.SetValue(IsRegisteredProperty, true);

            // Reloading the root re-applies the current filter. Unloading stops a pending run so
            // it does not fire against an unloaded tree. These handlers capture the root and are
            // never removed.
            root.Loaded += (_, _) => ScheduleApply(root);
            root.Unloaded += (_, _) => CancelDebounce(root);
        }

        private static void ScheduleApply(FrameworkElement root)
        {
            if (root.GetValue(DebounceTimerProperty) is not DispatcherTimer timer)
            {
                // The timer is created lazily on the first change. The Tick handler stops the
                // timer before filtering, so each schedule produces exactly one run.
                timer = new DispatcherTimer { Interval = DebounceDelay };
                timer.Tick += (_, _) =>
                {
                    timer.Stop();
                    ApplyFilter(root);
                };
                root.SetValue(DebounceTimerProperty, timer);
            }

            // Stop then Start restarts the full interval, which is what merges rapid changes into
            // one run.
            timer.Stop();
            timer.Start();
        }

        private static void CancelDebounce(FrameworkElement root)
        {
            if (root.GetValue(DebounceTimerProperty) is DispatcherTimer timer)
            {
                // The timer is only stopped, not discarded; the next ScheduleApply restarts it.
                timer.Stop();
            }
        }

        private static void ApplyFilter(FrameworkElement root)
        {
            // Trimming makes a whitespace-only filter inactive, and " blade " searches as "blade".
            var filter = GetFilterText(root).Trim();
            var isActive = !string.IsNullOrEmpty(filter);

            // Explicit expanders are the section boundaries.
            var expanders = EnumerateLogicalDescendants(root).OfType<Expander>().ToList();

            // Search broadens scope: force each expander open so rows inside
            // collapsed sections are discoverable. We record the author's
            // baseline only on the first keystroke so consecutive keystrokes
            // don't overwrite the saved state.
            if (isActive)
            {
                // Nested Expanders are part of the descendant list too, so they are opened as
                // well. When the filter is inactive nothing is forced here; restoring happens per
                // Expander in ProcessExpander.
                foreach (var expander in expanders)
                {
                    OverrideIsExpanded(expander, true);
                }
            }

            // Every Expander is opened before any row is examined, so the visibility decisions
            // below run on the already expanded tree.
            foreach (var expander in expanders)
            {
                ProcessExpander(expander, filter, isActive);
            }
        }

        private static void ProcessExpander(Expander expander, string filter, bool isActive)
        {
            // Only the first Grid among the Expander's logical children holds rows. An Expander
            // without one is left untouched while filtering and is only restored once the filter
            // is cleared.
            var content = LogicalTreeHelper.GetChildren(expander).OfType<Grid>().FirstOrDefault();
            if (content is null)
            {
                if (!isActive)
                {
                    RestoreExpanderState(expander);
                }
                return;
            }

            var rows = LogicalTreeHelper.GetChildren(content).OfType<FrameworkElement>().ToList();
            var anyVisible = false;

            foreach (var row in rows)
            {
                var haystack = BuildSearchHaystack(row);
                // Inactive means every row is shown. When active, a row needs a non-empty haystack
                // that contains the filter. For example, "blade" in "Saw blade thickness" is found
                // at index 4, so the row shows; a row with no text and no tags is hidden.
                var rowVisible = !isActive
                    || (!string.IsNullOrEmpty(haystack)
                        && haystack.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0);

                if (rowVisible)
                {
                    // Restoring instead of setting Visible gives back the row's own binding or
                    // value. A row that its own binding hides therefore stays hidden, yet it still
                    // counts as a match.
                    RestoreVisibility(row);
                    anyVisible = true;
                }
                else
                {
                    OverrideVisibility(row, Visibility.Collapsed);
                }
            }

            // Clearing the filter restores both visibility and expansion. While the filter is
            // active, expansion stays forced open and only visibility is decided below.
            if (!isActive)
            {
                RestoreExpanderState(expander);
                return;
            }

            // Only row matches decide this; the Expander's own header text is never searched.
            if (anyVisible)
            {
                RestoreVisibility(expander);
            }
            else
            {
                OverrideVisibility(expander, Visibility.Collapsed);
            }
        }

        private static void RestoreExpanderState(Expander expander)
        {
            RestoreVisibility(expander);
            RestoreIsExpanded(expander);
        }

        /// <summary>
        /// Collects a row's searchable text: its first non-empty TextBlock text,
        /// its first non-empty string Label content, and its Tags. Tags are
        /// concatenated to the haystack so a filter term in Tags matches a row
        /// whose visible text says something else.
        /// </summary>
        private static string BuildSearchHaystack(DependencyObject row)
        {
            string? label = null;
            string? watermark = null;

            // The traversal is depth-first and pre-order, so "first" means first in logical-tree
            // order. The loop stops as soon as both texts are found.
            foreach (var child in EnumerateLogicalDescendants(row))
            {
                if (label is null && child is TextBlock tb && !string.IsNullOrWhiteSpace(tb.Text))
                {
                    label = tb.Text;
                }

                if (watermark is null
                    && child is Label lbl
                    && lbl.Content is string labelContent
                    && !string.IsNullOrWhiteSpace(labelContent))
                {
                    watermark = labelContent;
                }

                if (label is not null && watermark is not null)
                {
                    break;
                }
            }

            var tags = GetTags(row);
            // Blank parts are dropped, so there are no stray separators. Example: TextBlock
            // "Units" and Tags "metric;imperial" give "Units metric;imperial", which the filter
            // "metric" finds as a substring.
            return string.Join(" ", new[] { label, watermark, tags }.Where(part => !string.IsNullOrWhiteSpace(part)));
        }

        /// <summary>
        /// Recursively yields only logical-tree children, pre-order. OfType drops
        /// non-DependencyObject children such as plain string content.
        /// </summary>
        private static IEnumerable<DependencyObject> EnumerateLogicalDescendants(DependencyObject root)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            {
                yield return child;
                foreach (var grand in EnumerateLogicalDescendants(child))
                {
                    yield return grand;
                }
            }
        }

        private static void OverrideVisibility(UIElement element, Visibility newValue)
        {
            // Only the first override records a baseline, so later keystrokes cannot replace the
            // original with an already overridden value. A binding takes precedence over a local
            // value. If there is neither, nothing is stored, but the flag is still set so that
            // restoring clears the property.
            if (!(bool)element.GetValue(IsVisibilityCachedProperty))
            {
                var binding = BindingOperations.GetBindingBase(element, UIElement.VisibilityProperty);
                if (binding is not null)
                {
                    element.SetValue(CachedVisibilityBindingProperty, binding);
                }
                else
                {
                    var localValue = element.ReadLocalValue(UIElement.VisibilityProperty);
                    if (localValue != DependencyProperty.UnsetValue)
                    {
                        element.SetValue(CachedVisibilityLocalProperty, localValue);
                    }
                }

                element.SetValue(IsVisibilityCachedProperty, true);
            }

            // Setting a local value replaces any binding on Visibility, which is why the binding
            // had to be cached first.
            element.SetValue(UIElement.VisibilityProperty, newValue);
        }

        private static void RestoreVisibility(UIElement element)
        {
            // With no override, elements that were never hidden keep their bindings and values
            // untouched.
            if (!(bool)element.GetValue(IsVisibilityCachedProperty))
            {
                // No cached state; never overrode this element's Visibility, so nothing to restore.
                return;
            }

            // Restore order is binding, then local value, then clearing to inherited or default
            // values.
            if (element.GetValue(CachedVisibilityBindingProperty) is BindingBase binding)
            {
                BindingOperations.SetBinding(element, UIElement.VisibilityProperty, binding);
            }
            else if (element.GetValue(CachedVisibilityLocalProperty) is { } localValue)
            {
                element.SetValue(UIElement.VisibilityProperty, localValue);
            }
            else
            {
                element.ClearValue(UIElement.VisibilityProperty);
            }

            // Removing the cache means the next override records a fresh baseline that reflects
            // any changes made since.
            element.ClearValue(IsVisibilityCachedProperty);
            element.ClearValue(CachedVisibilityBindingProperty);
            element.ClearValue(CachedVisibilityLocalProperty);
        }

        private static void OverrideIsExpanded(Expander expander, bool newValue)
        {
            // The same first-override-only capture as for Visibility, so the original expansion
            // survives repeated keystrokes.
            if (!(bool)expander.GetValue(IsIsExpandedCachedProperty))
            {
                var binding = BindingOperations.GetBindingBase(expander, Expander.IsExpandedProperty);
                if (binding is not null)
                {
                    expander.SetValue(CachedIsExpandedBindingProperty, binding);
                }
                else
                {
                    var localValue = expander.ReadLocalValue(Expander.IsExpandedProperty);
                    if (localValue != DependencyProperty.UnsetValue)
                    {
                        expander.SetValue(CachedIsExpandedLocalProperty, localValue);
                    }
                }

                expander.SetValue(IsIsExpandedCachedProperty, true);
            }

            expander.SetValue(Expander.IsExpandedProperty, newValue);
        }

        private static void RestoreIsExpanded(Expander expander)
        {
            if (!(bool)expander.GetValue(IsIsExpandedCachedProperty))
            {
                // We never overrode this Expander's IsExpanded (the caller
                // doesn't always call OverrideIsExpanded before calling
                // RestoreIsExpanded, e.g. when ProcessExpander runs while
                // !isActive). Without this guard the ClearValue calls below
                // would silently delete a binding the caller never had
                // cached, leaving the Expander unbound.
                return;
            }

            if (expander.GetValue(CachedIsExpandedBindingProperty) is BindingBase binding)
            {
                BindingOperations.SetBinding(expander, Expander.IsExpandedProperty, binding);
            }
            else if (expander.GetValue(CachedIsExpandedLocalProperty) is { } localValue)
            {
                expander.SetValue(Expander.IsExpandedProperty, localValue);
            }
            else
            {
                expander.ClearValue(Expander.IsExpandedProperty);
            }

            // Clearing the cache lets the next search record the current state, for example a
            // section the user expanded after the last search.
            expander.ClearValue(IsIsExpandedCachedProperty);
            expander.ClearValue(CachedIsExpandedBindingProperty);
            expander.ClearValue(CachedIsExpandedLocalProperty);
        }
    }
}
