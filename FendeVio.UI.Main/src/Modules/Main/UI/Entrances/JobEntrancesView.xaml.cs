/*
 * Code-behind for the job entrances view. It restores the entrances grid's saved column layout
 * when the grid loads and saves the layout when the view unloads. Any failure is logged rather
 * than allowed to escape. The Prism navigation callbacks do nothing and accept every request.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CalvaVex.MVVM.IO;
using Prism.Regions;
using FendeVio.Core.Infrastructure;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Entrances
{
   /// <summary>
   /// Interaction logic for JobEntrancesView.xaml
   /// </summary>
   public partial class JobEntrancesView : UserControl, INavigationAware
   {
      /// <summary>
      /// Load and save both use this name, so they address the same layout.
      /// </summary>
      const string LAYOUT_FILE_BASENAME = "JobEntrancesView";

      private readonly GridLayoutService _gridLayoutService;
      private readonly IErrorLogger _errorLogger;

      public JobEntrancesView(IFileService fileService, IErrorLogger errorLogger)
      {
         _errorLogger = errorLogger;
         _gridLayoutService = new GridLayoutService(fileService, errorLogger);

         InitializeComponent();

         EntrancesGridView.Loaded += GridView_Loaded;
      }

      public void OnNavigatedTo(NavigationContext navigationContext)
      {
      }

      public bool IsNavigationTarget(NavigationContext navigationContext)
      {
         return true;
      }

      public void OnNavigatedFrom(NavigationContext navigationContext)
      {
      }

      private void GridView_Loaded(object sender, RoutedEventArgs e)
      {
         // The load is deferred to ContextIdle so the layout is applied after the dispatcher has
         // finished higher-priority work such as rendering the newly loaded grid.
         Dispatcher.BeginInvoke(() =>
         {
            try
            {
               _gridLayoutService.LoadLayoutFor(EntrancesGridView, LAYOUT_FILE_BASENAME);
            }
            catch (Exception ex)
            {
               _errorLogger.Catch(ex);
            }
         }, System.Windows.Threading.DispatcherPriority.ContextIdle);
      }

      private void JobEntrancesView_OnUnloaded(object sender, RoutedEventArgs e)
      {
         try
         {
            _gridLayoutService.SaveLayoutFor(EntrancesGridView, LAYOUT_FILE_BASENAME);
         }
         catch (Exception ex)
         {
            _errorLogger.Catch(ex);
         }

         // Detaches both handlers so the unloaded view keeps no event subscriptions from this
         // class.
         Unloaded -= JobEntrancesView_OnUnloaded;
         EntrancesGridView.Loaded -= GridView_Loaded;
      }


   }
}
