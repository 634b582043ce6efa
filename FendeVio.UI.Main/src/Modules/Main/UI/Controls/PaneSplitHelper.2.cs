using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using FendeVio.Core.Infrastructure.Diagnostics;

namespace FendeVio.Modules.Main.UI.Controls;

/// <summary>
/// Pane-composition helper: split or recombine the host view's pane group.
///
/// Expected structure:
/// <code>
/// RadSplitContainer                             ← parentContainer
///   ├─ RadPaneGroup                             ← splitGroup (only when split)
///   │    └─ RadDocumentPane
///   └─ RadPaneGroup                             ← mainGroup (last group)
///        └─ RadDocumentPane
///             └─ host view
/// </code>
/// Detection is structural: does <c>parentContainer</c> hold a second child group,
/// and which child does this view's pane sit in?
/// </summary>
public static class PaneSplitHelper
{
    /// <summary>
    /// Splits or recombines the host view's pane so its content is side-by-side with the
    /// rest of the layout (or back into its primary group when recombining).
    /// </summary>
    /// <returns><c>true</c> if the view is left in the split state; otherwise <c>false</c>.</returns>
    public static bool Apply(FrameworkElement hostView, bool desiredSplitState)
    {
        // Used only for trace output, to tell apart hosts sharing this helper.
        var hostType = hostView.GetType().Name;

        // ── Walk tree ────────────────────────────────────────────────────────
        // hostView → RadDocumentPane → RadPaneGroup → RadSplitContainer
        if (hostView.Parent is not RadDocumentPane myPane)
        {
            DebugTracer.Write(DebugCategory.ElevationExplorer,
                () => $"[PaneSplitHelper] {hostType} desired={desiredSplitState} — ABORT: Parent is not RadDocumentPane (parent={hostView.Parent?.GetType().Name ?? "null"})");
            return false;
        }

        if (myPane.Parent is not RadPaneGroup myGroup)
        {
            DebugTracer.Write(DebugCategory.ElevationExplorer,
                () => $"[PaneSplitHelper] {hostType} desired={desiredSplitState} — ABORT: RadDocumentPane.Parent is not RadPaneGroup (parent={myPane.Parent?.GetType().Name ?? "null"})");
            return false;
        }

        if (myGroup.Parent is not RadSplitContainer parentContainer)
        {
            DebugTracer.Write(DebugCategory.ElevationExplorer,
                () => $"[PaneSplitHelper] {hostType} desired={desiredSplitState} — ABORT: RadPaneGroup.Parent is not RadSplitContainer (parent={myGroup.Parent?.GetType().Name ?? "null"})");
            return false;
        }

        // ── Guardrail: remove phantom empty RadPaneGroups ────────────────────
        // Empty RadPaneGroups left in the container would confuse split/recombine
        // detection, so remove them first.
        foreach (var emptyGroup in parentContainer.Items.Cast<object>()
                     .OfType<RadPaneGroup>()
                     .Where(item => item.Items.Count == 0)
                     .ToList())
        {
            DebugTracer.Write(DebugCategory.ElevationExplorer,
                () => $"[PaneSplitHelper] {hostType} — removing phantom empty group from container");
            parentContainer.Items.Remove(emptyGroup);
        }

        // ── Structural identification ────────────────────────────────────────
        var isCurrentlySplit = parentContainer.Items.Count > 1;

        // splitGroup: first RadPaneGroup in parentContainer (only exists when split is active)
        RadPaneGroup? splitGroup = isCurrentlySplit
            ? parentContainer.Items.Cast<object>()
                .OfType<RadPaneGroup>()
                .FirstOrDefault()
            : null;

        // mainGroup: last RadPaneGroup in parentContainer
        var mainGroup = parentContainer.Items.Cast<object>()
            .OfType<RadPaneGroup>()
            .LastOrDefault();

        DebugTracer.Write(DebugCategory.ElevationExplorer,
            () => $"[PaneSplitHelper] {hostType} desired={desiredSplitState} isCurrentlySplit={isCurrentlySplit} " +
                  $"containerItems={parentContainer.Items.Count} myGroupItems={myGroup.Items.Count} " +
                  $"inSplitGroup={myGroup == splitGroup}");

        // ── Apply ─────────────────────────────────────────────────────────────
        if (desiredSplitState)
        {
            // Already split: move this pane into the first group so all split views share it.
            if (isCurrentlySplit)
            {
                // Already split — ensure this pane is in splitGroup
                if (myGroup != splitGroup)
                {
                    if (splitGroup is null)
                    {
                        DebugTracer.Write(DebugCategory.ElevationExplorer,
                            () => $"[PaneSplitHelper] {hostType} — ABORT join: splitGroup not found");
                        return false;
                    }

                    myGroup.Items.Remove(myPane);
                    splitGroup.Items.Add(myPane);
                    DebugTracer.Write(DebugCategory.ElevationExplorer,
                        () => $"[PaneSplitHelper] {hostType} — JOINED splitGroup. splitGroupItems={splitGroup.Items.Count}");
                }
                else
                {
                    DebugTracer.Write(DebugCategory.ElevationExplorer,
                        () => $"[PaneSplitHelper] {hostType} — no-op, already in splitGroup");
                }

                return true;
            }

            // Not yet split — create the second group.
            // Move the view's pane OUT of mainGroup into a fresh group, set the container
            // orientation so the groups sit side by side, insert at index 0.
            if (myGroup.Items.Count <= 1)
            {
                DebugTracer.Write(DebugCategory.ElevationExplorer,
                    () => $"[PaneSplitHelper] {hostType} — ABORT split: only {myGroup.Items.Count} item(s) in group, need >1");
                return false;
            }

            myGroup.Items.Remove(myPane);
            var newGroup = new RadPaneGroup();
            newGroup.Items.Add(myPane);

            // Horizontal = panes laid out side by side
            parentContainer.Orientation = Orientation.Horizontal;
            // Index 0 makes the new group the first item, which is how splitGroup is later found.
            parentContainer.Items.Insert(0, newGroup);

            DebugTracer.Write(DebugCategory.ElevationExplorer,
                () => $"[PaneSplitHelper] {hostType} — SPLIT created. containerItems={parentContainer.Items.Count}");
            return true;
        }

        // desiredSplitState == false — recombine
        if (!isCurrentlySplit || myGroup == mainGroup)
        {
            DebugTracer.Write(DebugCategory.ElevationExplorer,
                () => $"[PaneSplitHelper] {hostType} — no-op, already in mainGroup or not split");
            return false;
        }

        if (mainGroup is null)
        {
            DebugTracer.Write(DebugCategory.ElevationExplorer,
                () => $"[PaneSplitHelper] {hostType} — ABORT recombine: mainGroup not found");
            // Returns true because the pane stays where it was, still split.
            return true;
        }

        myGroup.Items.Remove(myPane);
        mainGroup.Items.Add(myPane);

        // If splitGroup is now empty, remove it
        if (splitGroup is not null && splitGroup.Items.Count == 0)
            parentContainer.Items.Remove(splitGroup);

        DebugTracer.Write(DebugCategory.ElevationExplorer,
            () => $"[PaneSplitHelper] {hostType} — RECOMBINE done. containerItems={parentContainer.Items.Count}");
        return false;
    }
}
