/*
 * Keeps a list of selection behaviors attached to whichever drawing is active, and moves them
 * across when an ActiveDrawingChangedEvent arrives. AddBehavior, RemoveBehavior and RemoveAll
 * change that list. They wire each behavior to the shared services and keep the elevation view
 * model's drawing buttons in step, while UseSelectionBehavior replaces the whole list with one
 * behavior. All methods share the behavior list and the current drawing and view model pair, which
 * only the event handler sets. Highlights are temporary entities on the active drawing, tagged
 * with an EntityDataWrapper whose Type groups them so ClearHighlights can drop one group at a
 * time.
 */
using ValvoTec.Controls;
using Microsoft.Extensions.Logging;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using FendeVio.Core.Processing;

namespace FendeVio.Modules.Main.UI.Cad
{
  public class DrawingBehaviorsService : IDrawingBehaviorsService
  {
    private readonly IEventAggregator _eventAggregator;
    private readonly IAppService _appService;
    private readonly FendeVio.Modules.Main.Services.IUserSettingsService _userSettings;
    private readonly ILocalUserSettingsService _localUserSettings;
    private readonly IErrorLogger _errorLogger;
    private readonly ILogger _logger;

    /// <summary>
    /// Outlives drawing switches; behaviors stay in the order they were added, and a new drawing
    /// receives them in that same order.
    /// </summary>
    List<DrawingSelectionBehavior> ActiveBehaviors { get; set; } = new List<DrawingSelectionBehavior>();
    /// <summary>
    /// Together with activeDrawing this is set only by OnActiveDrawingChanged; either may be null,
    /// and each method skips the view model or drawing work whose field is null.
    /// </summary>
    ElevationDrawingViewModel elevationDrawingViewModel;
    DrawingViewportLayout activeDrawing;

    public DrawingBehaviorsService(IEventAggregator eventAggregator,
        IAppService appService,
        FendeVio.Modules.Main.Services.IUserSettingsService userSettings,
        ILocalUserSettingsService localUserSettings,
        IErrorLogger errorLogger,
        ILoggerFactory loggerFactory)
    {
      // Only the logger factory is checked here; a null factory throws before any other field is
      // assigned.
      _logger = loggerFactory?.CreateLogger<DrawingBehaviorsService>() ?? throw new ArgumentNullException(nameof(loggerFactory));
      _logger.LogInformation("DrawingBehaviorsService constructor called");

      _eventAggregator = eventAggregator;
      _appService = appService;
      _userSettings = userSettings;
      _localUserSettings = localUserSettings;
      _errorLogger = errorLogger;

      // Listen for the active drawing changed event
      _eventAggregator.GetEvent<ActiveDrawingChangedEvent>().Subscribe(OnActiveDrawingChanged);
      
      // Listen for elevation switching events to handle drawing focus
      _eventAggregator.GetEvent<ActiveElevationMetadataChangedEvent>().Subscribe(OnElevationMetadataChanged);
      
      _logger.LogInformation("DrawingBehaviorsService constructor completed");
    }
    private void OnElevationMetadataChanged(ActiveElevationMetadataChangedEventArgs args)
    {
    }
    private void OnActiveDrawingChanged(ActiveDrawingChangedEventArgs evt)
    {
      _logger.LogInformation(
          "ActiveDrawingChangedEvent received - OldDrawing: {OldDrawing}, NewDrawing: {NewDrawing}, Elevation: {ElevationCode}",
          activeDrawing?.GetHashCode(), evt.DesignControl?.GetHashCode(), evt.ElevationDrawingViewModel?.Elevation?.Code);

      // Skip detaching and attaching if it's the same drawing
      if (activeDrawing == evt.DesignControl && elevationDrawingViewModel == evt.ElevationDrawingViewModel)
      {
        _logger.LogDebug("Reusing same view, no need to re-attach behaviors");
        return;
      }

      // Detach current behaviors from the old drawing
      if (activeDrawing != null && elevationDrawingViewModel != null)
      {   
        _logger.LogInformation("Unsetting active drawing - Elevation: {ElevationCode}, BehaviorCount: {BehaviorCount}",
              elevationDrawingViewModel.Elevation?.Code, ActiveBehaviors.Count);
        
        elevationDrawingViewModel.ShowDrawingControls = false;
        elevationDrawingViewModel.DrawingControls = null;

        foreach (var behavior in ActiveBehaviors)
        {
          _logger.LogDebug("Detaching behavior {BehaviorType} from old drawing", behavior.GetType().Name);
          behavior.OnDetached();
          activeDrawing.RemoveDrawingBehavior(behavior);
        }
      }

      // The behavior list itself is kept, so the same instances move to the new drawing.
      activeDrawing = evt.DesignControl;
      elevationDrawingViewModel = evt.ElevationDrawingViewModel;

      // Attach current behaviors to the new drawing
      if (activeDrawing != null && elevationDrawingViewModel != null)
      {
        _logger.LogInformation(
            "Setting new active drawing - Elevation: {ElevationCode}, DrawingHash: {DrawingHash}, IsInitialized: {IsInitialized}, RenderContextValid: {RenderContextValid}",
            elevationDrawingViewModel.Elevation?.Code, activeDrawing.GetHashCode(),
            activeDrawing.IsReadyForScene, activeDrawing.IsRenderContextValid);
        
        // Don't clear drawing controls here - let individual behaviors manage their own controls
        
        foreach (var behavior in ActiveBehaviors)
        {
          _logger.LogDebug("Attaching behavior {BehaviorType} to new drawing", behavior.GetType().Name);
          // The behavior is registered with the drawing before OnAttached receives it; AddBehavior
          // uses the same order.
          activeDrawing.AddDrawingBehavior(behavior);
          behavior.OnAttached(activeDrawing);
        }
      }
      else
      {
        _logger.LogInformation("No active drawing set - clearing elevation drawing view model");
      }
    }

    /// <summary>
    /// RemoveAll runs first, so afterwards the list holds exactly this behavior and the view model
    /// shows only its buttons.
    /// </summary>
    public void UseSelectionBehavior(DrawingSelectionBehavior behavior)
    {
      RemoveAll();
      AddBehavior(behavior);
    }

    public void AddBehavior(DrawingSelectionBehavior behavior)
    {
      _logger.LogInformation(
          "AddBehavior called for behavior {BehaviorType} - ActiveDrawing: {ActiveDrawingHash}, ElevationViewModel: {ElevationViewModel}",
          behavior.GetType().Name, activeDrawing?.GetHashCode(), elevationDrawingViewModel?.GetHashCode());

      // Services are assigned on every add, so a behavior that is removed and added again is wired
      // again.
      behavior.EventAggregator = _eventAggregator;
      behavior.AppService = _appService;
      behavior.UserSettings = _userSettings;
      behavior.LocalUserSettings = _localUserSettings;

      if (elevationDrawingViewModel != null)
      {
        elevationDrawingViewModel.ShowDrawingControls = true;
        // This replaces the shown buttons rather than merging them; with several behaviors only
        // the latest one's buttons are shown until UpdateDrawingButtons combines them.
        elevationDrawingViewModel.DrawingControls = behavior.DrawingButtons;
        _logger.LogDebug("Updated elevation drawing view model controls for behavior {BehaviorType}", behavior.GetType().Name);
      }

      // Attach to active drawing if available
      if (activeDrawing != null)
      {
        _logger.LogInformation("Attaching behavior {BehaviorType} to active drawing - IsInitialized: {IsInitialized}, RenderContextValid: {RenderContextValid}",
            behavior.GetType().Name, activeDrawing.IsReadyForScene, activeDrawing.IsRenderContextValid);
        
        activeDrawing.AddDrawingBehavior(behavior);
        behavior.OnAttached(activeDrawing);
        _logger.LogDebug("Behavior {BehaviorType} successfully attached to active drawing", behavior.GetType().Name);
      }
      else
      {
        _logger.LogWarning("No active drawing available when adding behavior {BehaviorType} - behavior will be attached when drawing becomes available", 
            behavior.GetType().Name);
      }

      // The behavior is listed whether or not a drawing was available; the next drawing change
      // attaches it.
      ActiveBehaviors.Add(behavior);
      _logger.LogInformation("Behavior {BehaviorType} added to ActiveBehaviors. Total behaviors: {BehaviorCount}", 
          behavior.GetType().Name, ActiveBehaviors.Count);

      for (int j = 0; j < ActiveBehaviors.Count; j++)
      {
        _logger.LogDebug("{index} {Behavior}  <<<<<<<<<<<<<<<<", j, ActiveBehaviors[j].ToString());
      }
    }

    /// <summary>
    /// Takes this behavior's buttons out of the view model, detaches it from the active drawing and
    /// drops it from the list; any exception is logged and reported rather than thrown.
    /// </summary>
    public void RemoveBehavior(DrawingSelectionBehavior behavior)
    {
      try
      {
        _logger.LogInformation("RemoveBehavior called for behavior {BehaviorType}", behavior.GetType().Name);

        if (elevationDrawingViewModel != null)
        {
          if (behavior.DrawingButtons?.Count > 0)
          {
            // The shown list may be the behavior's own list; work on a copy so its buttons stay.
            if (ReferenceEquals(elevationDrawingViewModel.DrawingControls, behavior.DrawingButtons))
            {
              elevationDrawingViewModel.DrawingControls = behavior.DrawingButtons.ToList();
            }

            // After a removal j is stepped back, so the same button is checked again and the loop
            // advances only once IndexOf returns -1; with controls [A,B,A] and buttons [A], both
            // copies of A are removed and B stays.
            for (int j = 0; j < behavior.DrawingButtons.Count; j++)
            {
              var currentButton = behavior.DrawingButtons[j];
              
              // If the button is in the current collection, then remove it.
              if(elevationDrawingViewModel.DrawingControls?.IndexOf(currentButton) >= 0)
              {
                elevationDrawingViewModel.DrawingControls?.Remove(currentButton);
                j--;
              }
              
            }

          }

          // With no buttons left the panel is hidden and the list set to null, the same state
          // RemoveAll leaves.
          if (elevationDrawingViewModel.DrawingControls?.Count == 0)
          {
            elevationDrawingViewModel.ShowDrawingControls = false;
            elevationDrawingViewModel.DrawingControls = null;
          }
        }

        // Detach from the drawing immediately if it's the active one
        if (activeDrawing != null)
        {
          _logger.LogDebug("Removing behavior {BehaviorType} from active drawing", behavior.GetType().Name);
          // OnDetached is called only when the drawing reports the behavior was registered with
          // it, so a behavior never attached to this drawing is not detached.
          if (activeDrawing.RemoveDrawingBehavior(behavior))
          {
            behavior.OnDetached();
            _logger.LogDebug("Behavior {BehaviorType} successfully detached from active drawing", behavior.GetType().Name);
          }
        }
        else
        {
          _logger.LogDebug("No active drawing available when removing behavior {BehaviorType}", behavior.GetType().Name);
        }

        // If the behavior was not listed, List.Remove changes nothing and returns false.
        ActiveBehaviors.Remove(behavior);
        _logger.LogInformation("Behavior {BehaviorType} removed from ActiveBehaviors. Total behaviors: {BehaviorCount}", 
            behavior.GetType().Name, ActiveBehaviors.Count);
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error occurred while removing behavior {BehaviorType}", behavior.GetType().Name);
        _errorLogger.LogSync(ex);
      }
    }

    /// <summary>
    /// Unlike RemoveBehavior, every listed behavior gets OnDetached even when there is no active
    /// drawing, and there is no catch, so an exception stops the loop before the list is cleared.
    /// </summary>
    public void RemoveAll()
    {
      // Clear drawing controls from the elevation drawing view model
      if (elevationDrawingViewModel != null)
      {
        elevationDrawingViewModel.ShowDrawingControls = false;
        elevationDrawingViewModel.DrawingControls = null;
        _logger.LogDebug("Cleared elevation drawing view model controls");
      }

      foreach (var behavior in ActiveBehaviors)
      {
        _logger.LogDebug("Detaching behavior {BehaviorType} during RemoveAll", behavior.GetType().Name);
        // Detach from the drawing immediately if it's the active one
        if (activeDrawing != null)
        {
          activeDrawing.RemoveDrawingBehavior(behavior);
        }
        behavior.OnDetached();
      }
      
      ActiveBehaviors.Clear();
      _logger.LogInformation("All behaviors removed. Total behaviors: {BehaviorCount}", ActiveBehaviors.Count);
    }

    /// <summary>
    /// Updates the drawing buttons in the view model based on the active behaviors
    /// </summary>
    public void UpdateDrawingButtons()
    {
      // Buttons are gathered in behavior order, and null or empty button lists are skipped;
      // behaviors with 2 and 0 buttons show 2, and if all are empty the panel is hidden and set to
      // null.
      if (elevationDrawingViewModel != null)
      {
        var allButtons = new List<DrawingSelectionButton>();
        foreach (var behavior in ActiveBehaviors)
        {
          if (behavior.DrawingButtons?.Count > 0)
          {
            allButtons.AddRange(behavior.DrawingButtons);
          }
        }

        if (allButtons.Count > 0)
        {
          elevationDrawingViewModel.ShowDrawingControls = true;
          elevationDrawingViewModel.DrawingControls = allButtons;
          _logger.LogDebug("Updated drawing buttons - Button count: {ButtonCount}", allButtons.Count);
        }
        else
        {
          elevationDrawingViewModel.ShowDrawingControls = false;
          elevationDrawingViewModel.DrawingControls = null;
          _logger.LogDebug("No drawing buttons available - hiding controls");
        }
      }
    }

    public bool Contains(DrawingSelectionBehavior behavior)
    {
      if(ActiveBehaviors == null)
      {
        return false;
      }

      return ActiveBehaviors.Contains(behavior);
    }

    public void ClearHighlights(string highlightType)
    {
      if (activeDrawing == null) return;

      // Only entities whose EntityData is an EntityDataWrapper with exactly this Type string are
      // chosen; ToList takes a snapshot first, so TempEntities is not changed while it is being
      // enumerated.
      var entitiesToRemove = activeDrawing.TempEntities
          .Where(e =>
          {
            if (e.EntityData is EntityDataWrapper wrapper)
            {
              return wrapper.Type == highlightType;
            }
            return false;
          })
          .ToList();

      foreach (var entity in entitiesToRemove)
      {
        activeDrawing.TempEntities.Remove(entity);
      }

      // The drawing is redrawn only when something was actually removed.
      if (entitiesToRemove.Count > 0)
      {
        activeDrawing.Invalidate();
      }
    }



    public void HighlightRegions(IEnumerable<devDept.Eyeshot.Entities.Region?> regions, string highlightType)
    {
      if (activeDrawing == null) return;

      // Earlier highlights of the same type are cleared first, so a second call replaces rather
      // than stacks them; highlights of other types remain.
      ClearHighlights(highlightType);

      // Falls back to Gold at alpha 112 of 255 when the settings service, the drawing settings or
      // the color is null.
      var highlightColor = _userSettings?.RoamingUserSettings.GetDrawingSettings()?.HighlightColor
          ?? System.Drawing.Color.FromArgb(112, System.Drawing.Color.Gold);

      foreach (var originalRegion in regions)
      {
        try
        {
          // Clone the region
          var highlightRegion = (devDept.Eyeshot.Entities.Region)originalRegion.Clone();

          highlightRegion.Regen(0.01);

          highlightRegion.Color = highlightColor;

          highlightRegion.EntityData = new EntityDataWrapper { Type = highlightType };
          // A non-selectable highlight cannot itself be picked by selection.
          highlightRegion.Selectable = false;

          highlightRegion.Regen(0.01);
          activeDrawing.TempEntities.Add(highlightRegion);
        }
        catch (Exception ex)
        {
          // Only the failing region is skipped; the remaining regions are still added.
          _logger.LogWarning(ex, "Failed to create highlight region");
        }
      }

      // Invalidate runs even when no region was added, because ClearHighlights may already have
      // removed entities.
      activeDrawing.Invalidate();
    }
  }
}
