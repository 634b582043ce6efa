/*
 * Moves a view's document pane between the pane groups of the split container that holds it. Apply
 * walks up the parents view → RadDocumentPane → RadPaneGroup → RadSplitContainer and returns false
 * if any link is another type. It first removes empty groups, then treats the container as split
 * when more than one item remains, with the first group as the split group and the last as the
 * main group. Apply returns true when the call leaves the view split off, and false when the view
 * stays in or returns to the main layout, or when the call aborts.
 */
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Infrastructure.Diagnostics;

namespace FendeVio.Modules.Main.UI.Controls
{
    /// <summary>
    /// Splits or recombines a view's RadPane within its RadSplitContainer.
    /// This class is purely about moving the View's pane between pane groups.
    /// </summary>
    public static class PaneSplitHelper
    {
        /// <summary>
        /// Splits or recombines. When leaving the split state,
        /// it moves the view back into the main group.
        /// </summary>
        public static bool Apply(FrameworkElement hostView, bool desiredSplitState)
        {
            string hostType = hostView.GetType().Name;

            if (hostView.Parent is not RadDocumentPane myPane)
            {
                DebugTracer.Write(DebugCategory.UiEvents,
                    () => $"[PaneSplitHelper] {hostType} desired={desiredSplitState} — ABORT: Parent is not RadDocumentPane (parent={hostView.Parent?.GetType().Name ?? "null"})");
                return false;
            }

            if (myPane.Parent is not RadPaneGroup myGroup)
            {
                DebugTracer.Write(DebugCategory.UiEvents,
                    () => $"[PaneSplitHelper] {hostType} desired={desiredSplitState} — ABORT: RadDocumentPane.Parent is not RadPaneGroup (parent={myPane.Parent?.GetType().Name ?? "null"})");
                return false;
            }

            if (myGroup.Parent is not RadSplitContainer parentContainer)
            {
                DebugTracer.Write(DebugCategory.UiEvents,
                    () => $"[PaneSplitHelper] {hostType} desired={desiredSplitState} — ABORT: RadPaneGroup.Parent is not RadSplitContainer (parent={myGroup.Parent?.GetType().Name ?? "null"})");
                return false;
            }

            // Drops groups that earlier moves left empty, so they don't make the container count
            // as split below; ToList is taken first so the collection isn't changed while it is
            // being enumerated.
            var phantomGroups = parentContainer.Items.Cast<object>()
                .Where(item => item is RadPaneGroup g && g.Items.Count == 0)
                .ToList();
            foreach (var phantom in phantomGroups)
            {
                DebugTracer.Write(DebugCategory.UiEvents,
                    () => $"[PaneSplitHelper] {hostType} — removing phantom empty group from container");
                parentContainer.Items.Remove(phantom);
            }

            // With a split, the first group (index 0, where new split groups are inserted) is the
            // split group and the last is the main group; with a single group, mainGroup is that
            // group and splitGroup is null.
            var isCurrentlySplit = parentContainer.Items.Count > 1;
            var splitGroup = isCurrentlySplit
                ? parentContainer.Items.Cast<object>().OfType<RadPaneGroup>().FirstOrDefault()
                : null;
            var mainGroup = parentContainer.Items.Cast<object>().OfType<RadPaneGroup>().LastOrDefault();

            DebugTracer.Write(DebugCategory.UiEvents,
                () => $"[PaneSplitHelper] {hostType} desired={desiredSplitState} isCurrentlySplit={isCurrentlySplit} " +
                      $"containerItems={parentContainer.Items.Count} myGroupItems={myGroup.Items.Count} " +
                      $"inSplitGroup={ReferenceEquals(myGroup, splitGroup)}");

            if (desiredSplitState)
            {
                if (!isCurrentlySplit)
                {
                    // A lone pane can't be split off, since moving it would empty its group; false
                    // tells the caller nothing changed.
                    if (myGroup.Items.Count <= 1)
                    {
                        DebugTracer.Write(DebugCategory.UiEvents,
                            () => $"[PaneSplitHelper] {hostType} — ABORT split: only {myGroup.Items.Count} item(s) in group, need >1");
                        return false;
                    }

                    // Example: one group [A, B]; Apply(A, true) moves A into a new group inserted
                    // at index 0, giving [[A], [B]] side by side, and returns true.
                    myGroup.Items.Remove(myPane);

                    var newSplitGroup = new RadPaneGroup();
                    newSplitGroup.Items.Add(myPane);

                    parentContainer.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    parentContainer.Items.Insert(0, newSplitGroup);

                    DebugTracer.Write(DebugCategory.UiEvents,
                        () => $"[PaneSplitHelper] {hostType} — SPLIT created. containerItems={parentContainer.Items.Count}");
                    return true;
                }
                else
                {
                    // A pane from another group joins the existing split group instead of creating
                    // a third group; if that empties its old group, the next Apply call removes it
                    // as a phantom.
                    if (!ReferenceEquals(myGroup, splitGroup))
                    {
                        if (splitGroup == null)
                        {
                            DebugTracer.Write(DebugCategory.UiEvents,
                                () => $"[PaneSplitHelper] {hostType} — ABORT join: splitGroup not found");
                            return false;
                        }

                        myGroup.Items.Remove(myPane);
                        splitGroup.Items.Add(myPane);

                        DebugTracer.Write(DebugCategory.UiEvents,
                            () => $"[PaneSplitHelper] {hostType} — JOINED splitGroup. splitGroupItems={splitGroup.Items.Count}");
                        return true;
                    }
                    DebugTracer.Write(DebugCategory.UiEvents,
                        () => $"[PaneSplitHelper] {hostType} — no-op, already in splitGroup");
                    return true;
                }
            }
            else
            {
                if (!isCurrentlySplit || ReferenceEquals(myGroup, mainGroup))
                {
                    DebugTracer.Write(DebugCategory.UiEvents,
                        () => $"[PaneSplitHelper] {hostType} — no-op, already in mainGroup or not split");
                    return false;
                }

                // Returns true because the pane stays where it is, still split off.
                if (mainGroup == null)
                {
                    DebugTracer.Write(DebugCategory.UiEvents,
                        () => $"[PaneSplitHelper] {hostType} — ABORT recombine: mainGroup not found");
                    return true;
                }

                // Example: [[A], [B]]; Apply(A, false) moves A into the main group, giving [B, A];
                // the emptied split group is removed, one group remains, and the call returns
                // false.
                myGroup.Items.Remove(myPane);
                mainGroup.Items.Add(myPane);

                if (splitGroup != null && splitGroup.Items.Count == 0)
                {
                    parentContainer.Items.Remove(splitGroup);
                }

                DebugTracer.Write(DebugCategory.UiEvents,
                    () => $"[PaneSplitHelper] {hostType} — RECOMBINE done. containerItems={parentContainer.Items.Count}");
                return false;
            }
        }
    }
}
