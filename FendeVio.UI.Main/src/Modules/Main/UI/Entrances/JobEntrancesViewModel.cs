/*
 * Presents a flat, sorted list of every valid entrance across all elevations of the active job,
 * built from the app's JobDataCache. The list is rebuilt when a job finishes loading, when the
 * view is navigated to and when elevation metadata is regenerated. Deleting an elevation removes
 * only that elevation's rows. Each EntranceItem is a display row filled with values copied from
 * the cached metadata, so changing a row does not change the models. Event subscriptions are made
 * in the constructor and dropped in Closed.
 */
using Prism;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using FendeVio.Core.Metadata;
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Elevations;

namespace FendeVio.Modules.Main.UI.Entrances
{
   public class JobEntrancesViewModel : BindableBase, IJobAwareDocumentPaneModel, INavigationAware
   {
      private readonly IAppService _appService;
      private readonly IEventAggregator _eventAggregator;
      private bool _isMetric;
   
      private string _title = "Entrances";

      private ObservableCollection<EntranceItem> _entrances = new ObservableCollection<EntranceItem>();
      public string Title { get => _title; set => SetProperty(ref _title, value); }
      public ObservableCollection<EntranceItem> Entrances { get => _entrances; set => SetProperty(ref _entrances, value); }
      public bool IsMetric { get => _isMetric; set => SetProperty(ref _isMetric, value); }

      public JobEntrancesViewModel(
         IAppService appService,
         IEventAggregator eventAggregator)
      {
         _appService = appService;
         _eventAggregator = eventAggregator;

         _eventAggregator.GetEvent<ElevationsMetadataGeneratedEvent>().Subscribe(OnElevationsMetadataGenerated);
         _eventAggregator.GetEvent<ElevationDeletedEvent>().Subscribe(OnElevationDeleted);
      }

      #region IJobAwareDocumentPaneModel

      public void Closed() { UnsubscribeFromEvents(); }

      public void Opening() { }

      public void OnActiveJobChangedAndLoaded(Job job)
      {
         // The ?. also covers a missing app service; with no cache, the current rows and IsMetric
         // stay as they were.
         if (_appService?.JobDataCache is null)
            return;

         var jobCache = _appService.JobDataCache;

         // A job without a vendor is treated as non-metric.
         IsMetric = jobCache.Model.Vendor?.IsMetric ?? false;

         LoadEntrancesFromJobCache(jobCache);
      }

      public void OnActiveJobClosed()
      {
         // Only the rows are cleared; IsMetric keeps its last value until the next job loads.
         Entrances.Clear();
      }

      #endregion

      #region Private Methods

      /// <summary>
      /// Unsubscribes from all event aggregator subscriptions.
      /// </summary>
      private void UnsubscribeFromEvents()
      {
         // Both handlers are removed, so after Closed the list no longer rebuilds on metadata
         // events or drops rows for deleted elevations.
         _eventAggregator.GetEvent<ElevationsMetadataGeneratedEvent>().Unsubscribe(OnElevationsMetadataGenerated);
         _eventAggregator.GetEvent<ElevationDeletedEvent>().Unsubscribe(OnElevationDeleted);
      }

      private void OnElevationsMetadataGenerated(ElevationsMetadataGeneratedEventArgs args)
      {
         // The event arguments are not read: any regeneration triggers a full rebuild from the
         // cache.
         if (_appService?.JobDataCache is not null)
            LoadEntrancesFromJobCache(_appService.JobDataCache);
      }

      /// <summary>
      /// Handles the ElevationDeletedEvent.
      /// </summary>
      /// <param name="elevationId">The Id of the elevation that was deleted.</param>
      private void OnElevationDeleted(string elevationId)
      {
         // Matches are copied to a list first, because removing from Entrances while enumerating a
         // Where query over it would throw InvalidOperationException.
         var toRemove = this.Entrances.Where(e => e.ElevationId == elevationId).ToList();

         foreach (var item in toRemove)
            this.Entrances.Remove(item);
      }

      /// <summary>
      /// Reloads the entrances from the job cache when navigated to.
      /// </summary>
      public void OnNavigatedTo(NavigationContext navigationContext)
      {
         if (_appService?.JobDataCache is null)
            return;

         var jobCache = _appService.JobDataCache;

         // Runs the same refresh as OnActiveJobChangedAndLoaded, so returning to the view shows
         // the cache's current state.
         IsMetric = jobCache.Model.Vendor?.IsMetric ?? false;

         LoadEntrancesFromJobCache(jobCache);
      }

      /// <summary>
      /// Rebuilds the Entrances collection from the unified JobDataCache.
      /// </summary>
      private void LoadEntrancesFromJobCache(JobDataCache jobCache)
      {
         // Rows are gathered and sorted in a local list before Entrances is touched, so views
         // never see a half-built or unsorted list.
         var flat = new List<EntranceItem>();

         foreach (var kvp in jobCache.Elevations)
         {
            var elCache = kvp.Value;
            // Elevations whose metadata or entrance list is null add no rows, and entrances
            // flagged InvalidEntrance are skipped.
            if (elCache.Metadata?.Entrances is null)
               continue;

            foreach (var e in elCache.Metadata.Entrances)
            {
               if (e.InvalidEntrance)
                  continue;

               // Size, hand and swing come from the first leaf only. With no leaf, the row shows
               // "No Door Selected", zero width and height, Hand.None and Swing.None.
               var item = new EntranceItem
               {
                  Id = e.Id,
                  ElevationId = elCache.ElevationId,
                  ElevationMark = elCache.Model.Code,
                  DoorMark = e.Code ?? string.Empty,
                  Door = e.DoorLeaf1?.Description ?? "No Door Selected",
                  Width = e.DoorLeaf1?.OpeningWidth ?? 0.0,
                  Height = e.DoorLeaf1?.OpeningHeight ?? 0.0,
                  Hand = e.DoorLeaf1?.Hand ?? Hand.None,
                  Swing = e.DoorLeaf1?.Swing ?? Swing.None,
                  Notes = e.System?.Description ?? string.Empty,
               };

               flat.Add(item);
            }
         }

         // Sort by elevation mark.
         flat.Sort((x, y) => StringComparer.OrdinalIgnoreCase.Compare(x.ElevationMark, y.ElevationMark));

         // The sort is OrdinalIgnoreCase, so "e2" and "E2" tie and "E10" comes before "E2".
         // List.Sort is unstable, so rows that share a mark may appear in any order. Clear raises
         // one Reset, and each Add raises its own notification.
         Entrances.Clear(); // keep same ObservableCollection instance for binding stability
         foreach (var item in flat)
            Entrances.Add(item);
      }
      #endregion

      /// <summary>
      /// Returning true lets Prism reuse this instance for each navigation to the view instead of
      /// creating a new one.
      /// </summary>
      public bool IsNavigationTarget(NavigationContext navigationContext)
      {
         return true;
      }

      public void OnNavigatedFrom(NavigationContext navigationContext)
      {
      }
   }

   /// <summary>
   /// A display row for one entrance that raises PropertyChanged for each property whose value
   /// actually changes; LoadEntrancesFromJobCache fills it through an object initializer.
   /// </summary>
   public class EntranceItem : System.ComponentModel.INotifyPropertyChanged
   {
      private string _id = string.Empty;
      private string _elevationId = string.Empty;
      private string _elevationMark = string.Empty;
      private string _doorMark = string.Empty;
      private string _door = string.Empty;
      private double _width;
      private double _height;
      private Hand _hand;
      private Swing _swing;
      private string _notes = string.Empty;

      public string Id { get => _id; set => SetProperty(ref _id, value); }
      public string ElevationId { get => _elevationId; set => SetProperty(ref _elevationId, value); }
      public string ElevationMark { get => _elevationMark; set => SetProperty(ref _elevationMark, value); }
      public string DoorMark { get => _doorMark; set => SetProperty(ref _doorMark, value); }
      public string Door { get => _door; set => SetProperty(ref _door, value); }
      public double Width { get => _width; set => SetProperty(ref _width, value); }
      public double Height { get => _height; set => SetProperty(ref _height, value); }
      public Hand Hand { get => _hand; set => SetProperty(ref _hand, value); }
      public Swing Swing { get => _swing; set => SetProperty(ref _swing, value); }
      public string Notes { get => _notes; set => SetProperty(ref _notes, value); }

      public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
      protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
         => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

      /// <summary>
      /// Uses object.Equals, which handles nulls and compares boxed value types by value, so
      /// assigning Width 0.0 over 0.0 returns false and raises nothing. CallerMemberName supplies
      /// the calling property's name, for example "Width".
      /// </summary>
      protected bool SetProperty<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
      {
         if (Equals(field, value)) return false;
         field = value;
         OnPropertyChanged(propertyName);
         return true;
      }
   }
}
