/*
 * Drawing selection behavior that records the metadata of each entity the user selects or
 * deselects in the active drawing. It raises SelectedEntitiesChanged with a copy of the selection
 * after every change. HighlightSelectableEntities resets the selection, clears the drawing's
 * temporary entities and passes optional skip lists to the base highlighting routines. A single
 * Deselect button clears every temporary entity, and zoom changes rescale the line weights of
 * highlighted paths.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Core.Processing;
using FendeVio.Models.Assemblies;
using System.Runtime.CompilerServices;
using Prism.Commands;
using System.Windows.Controls;
using devDept.Serialization;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using FendeVio.Core.Metadata;
using devDept.Eyeshot;
using FluentValidation.Results;
namespace FendeVio.Modules.Main.UI.Editor.ToolTabs;

/// <summary>
/// Event payload holding its own list built from the one passed in, so later changes to the source
/// list do not reach handlers.
/// </summary>
public class ExcludeSelectionEventArgs : EventArgs
{
    public ExcludeSelectionEventArgs(List<object> selectedVerticals)
    {
        SelectedVerticals = selectedVerticals.Cast<object>().ToList();
    }
    public List<object> SelectedVerticals { get; }
}

class ExcludeSelectionBehavior : DrawingSelectionBehavior
{
    public event EventHandler<ExcludeSelectionEventArgs> SelectedEntitiesChanged;
    /// <summary>
    /// Metadata objects of the selected entities; replaced by a new empty list each time selectable
    /// entities are highlighted.
    /// </summary>
    public List<object> SelectedVerticals;
    public ObservableCollection<int> SelectedVerticalNumbers;
    public ExcludeSelectionBehavior()
    {
        DrawingButtons = new List<DrawingSelectionButton>();
        SelectedVerticalNumbers = [];
        SelectedVerticals = new List<object>();
        // The only toolbar button, Deselect, runs RemoveAllCommand.
        DrawingButtons.Add(new DrawingSelectionButton("Deselect", RemoveAllCommand));
    }

    public override void HighlightSelectableEntities()
    {
        HighlightSelectableEntities(null, null);
    }

    /// <summary>
    /// Each overlay pass only refreshes the mouseover highlight at the cursor's world position.
    /// </summary>
    public override void DrawOverlay(devDept.Graphics.RenderContextBase renderContext, System.Drawing.Point mouseScreenLocation, devDept.Geometry.Point3D mouseWorldLocation)
    {
        HighlightOnMouseover(mouseWorldLocation);
    }

    private DelegateCommand _selectOddCommand;
    private DelegateCommand _selectAllCommand;
    public void HighlightSelectableEntities(List<int>? verticalsToSkip, List<AssemblySelection>? horizontalsToSkip)
    {
        // The selection resets without raising SelectedEntitiesChanged, and the temporary entities
        // are cleared before new highlights are added.
        SelectedVerticals = new List<object>();
        ActiveDrawing.TempEntities.Clear();
        HighlightVerticals(verticalsToSkip, false);
        HighlightHorizontals(horizontalsToSkip);
    }

    protected override void OnEntityDeselected(Entity entity)
    {
        // EntityData must be an EntityDataWrapper, or the cast throws; List.Remove drops the first
        // matching item and does nothing if it is absent.
        var vertical = ((EntityDataWrapper)entity.EntityData).Metadata;
        SelectedVerticals.Remove(vertical);
        OnSelectedEntitiesChanged();
    }

    protected override void OnEntitySelected(Entity entity)
    {
        // Selected entities are flagged and recolored with the selection color before their
        // metadata is recorded.
        entity.Selected = true;
        entity.Color = SelectionColor;
        var vertical = ((EntityDataWrapper)entity.EntityData).Metadata;
        SelectedVerticals.Add(vertical);
        OnSelectedEntitiesChanged();
    }

    protected override void OnZoomChanged(object sender, double newZoomFactor)
    {
        base.OnZoomChanged(sender, newZoomFactor);
        RefreshExcludeSelectionLineWeights();
    }

    private void RefreshExcludeSelectionLineWeights()
    {
        if (ActiveDrawing?.TempEntities == null) return;

        double currentZoom = ActiveDrawing.CurrentZoomFactor;
        foreach (var entity in ActiveDrawing.TempEntities)
        {
            if (entity is devDept.Eyeshot.Entities.LinearPath linearPath)
            {
                // Every LinearPath gets a base weight of 2.0 adapted to the current zoom; other
                // temporary entities keep their weight.
                double adaptiveWeight = CalculateAdaptiveLineWeight(2.0, currentZoom);
                linearPath.LineWeight = (float)adaptiveWeight;
            }
        }

    }

    private void OnSelectedEntitiesChanged()
    {
        // Handlers receive a snapshot of the selection, not the live list.
        SelectedEntitiesChanged?.Invoke(this, new ExcludeSelectionEventArgs(SelectedVerticals.ToList()));
    }

    private void DeselectEntity(Entity entity)
    {
        entity.Selected = false;
        // White marks an entity as unselected.
        entity.Color = System.Drawing.Color.White;
        OnEntityDeselected(entity);
    }
    private void SelectNone()
    {
        // Iterates over a copy of the temporary entities. Every entity is deselected, including
        // ones that were never selected, and each one raises SelectedEntitiesChanged; five
        // temporary entities give five events.
        foreach (var entity in ActiveDrawing.TempEntities.ToList())
        {
            DeselectEntity(entity);
        }

        // The drawing is redrawn once, after all entities are reset.
        ActiveDrawing.Invalidate();
    }
    private DelegateCommand _removeAllCommand;
    public DelegateCommand RemoveAllCommand => _removeAllCommand ?? (_removeAllCommand = new DelegateCommand(SelectNone));
}
