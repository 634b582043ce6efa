/*
 * Drives the detail screen for one door frame assembly under Prism navigation. OnNavigatedTo reads
 * a DoorFrameAssemblyDetailNavigationRequest, loads the vendor and parts, and then builds Assembly
 * in one of three ways: new from the factory, copied from a given assembly with a new Id, or
 * copied for editing. It then sets the edge visibility flags from DoorFrame.FrameType and
 * Assembly.Type, while their getters recompute the same kind of condition from current state. Part
 * and splice selection changes re-raise the computed Show* flags, and OnNavigatedFrom calls
 * UnsubscribeEventHandlers.
 */
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using MongoDB.Bson;
using Prism.Events;
using Prism.Regions;
using System;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.Modules.Main.UI.DoorFrames
{
    public class DoorFrameAssemblyDetailViewModel : AssemblyDetailViewModelBase, INavigationAware
    {
        /// <summary>
        /// Held false while OnNavigatedTo loads, and set back to true in its finally block whether
        /// loading succeeded or failed.
        /// </summary>
        private bool _enabledSaving;
        private bool _isGlassBiteVisible;
        private bool _isRightVisible;
        private bool _isLeftVisible;
        private bool _isTopVisible;
        private bool _isBottomVisible;

        public DoorFrameAssemblyDetailViewModel(IMessageDialog messageDialog, IFileService fileService, IEventAggregator eventAggregator,
            ILocalUserSettingsService localUserSettingsService, IApiClient apiClient, IDataCacheClient dataCacheClient, IAppService appService, IErrorLogger errorLogger,
            IJobOperationsService jobOperationsService)
            : base(messageDialog, fileService, localUserSettingsService, eventAggregator, apiClient, dataCacheClient, appService, errorLogger, jobOperationsService)
        {
            Title = "Door Frame Assembly Details";
        }
        
        public bool EnabledSaving
        {
            get => _enabledSaving;
            set => SetProperty(ref _enabledSaving, value);
        }

        /// <summary>
        /// ShowSpacing and ShowAddDeduct are computed from SelectedAssemblyPart and have no backing
        /// field, so they must be re-raised here for bindings to refresh.
        /// </summary>
        public override void OnSelectedAssemblyPartChanged()
        {
            RaisePropertyChanged(nameof(ShowSpacing));
            RaisePropertyChanged(nameof(ShowAddDeduct));
        }

        /// <summary>
        /// The three splice flags read SelectedSplicePart without storing anything, so each needs
        /// an explicit notification when the selection changes.
        /// </summary>
        public override void OnSelectedSplicePartChanged()
        {
            this.RaisePropertyChanged(nameof(ShowSpliceAddDeduct));
            this.RaisePropertyChanged(nameof(ShowSpliceSpacing));
            this.RaisePropertyChanged(nameof(ShowSpliceQuantity));
        }

        public bool IsGlassBiteVisible
        {
            get
            {
                // && binds tighter than ||, so this is false only when Assembly is a
                // DoorFrameAssemblyViewModel, DoorFrame is set, and the frame is Tuboflex or the
                // type is DoorFrameT; for example, a Tuboflex frame gives false.
                return !(Assembly is DoorFrameAssemblyViewModel dfVm) || DoorFrame == null ||
                       DoorFrame.FrameType != DoorFrameType.Tuboflex &&
                       Assembly.Type != AssemblyType.DoorFrameT;
            }

            // The setter stores through SetProperty into a field that the getter never reads; the
            // getter recomputes on every read.
            set => SetProperty(ref _isGlassBiteVisible, value);
        }

        public bool IsRightVisible
        {
            get
            {
                // DoorFrameGlassCystRight is visible regardless of glass bite, and
                // DoorFrameElevationRight only when IsGlassBiteVisible; a Tuboflex frame with an
                // ElevationRight assembly gives false.
                return (Assembly is DoorFrameAssemblyViewModel dfVm) && (IsGlassBiteVisible && Assembly.Type == AssemblyType.DoorFrameElevationRight ||
                                                                        Assembly.Type == AssemblyType.DoorFrameGlassCystRight);
            }
            set => SetProperty(ref _isRightVisible, value);
        }

        public bool IsLeftVisible
        {
            get
            {
                // Same rule as IsRightVisible, applied to the Left assembly types.
                return (Assembly is DoorFrameAssemblyViewModel dfVm) && (IsGlassBiteVisible && Assembly.Type == AssemblyType.DoorFrameElevationLeft ||
                                                                        Assembly.Type == AssemblyType.DoorFrameGlassCystLeft);
            }

            set => SetProperty(ref _isLeftVisible, value);
        }

        public bool IsTopVisible
        {
            get
            {
                // Only DoorFrameGlassBite depends on IsGlassBiteVisible here; X, Header and
                // HeaderElevation show the top edge on their own.
                return (Assembly is DoorFrameAssemblyViewModel dfVm) && (IsGlassBiteVisible && Assembly.Type == AssemblyType.DoorFrameGlassBite ||
                                                                        Assembly.Type == AssemblyType.DoorFrameX ||
                                                                        Assembly.Type == AssemblyType.DoorFrameHeader ||
                                                                        Assembly.Type == AssemblyType.DoorFrameHeaderElevation);
            }

            set => SetProperty(ref _isTopVisible, value);
        }

        public bool IsBottomVisible
        {
            get
            {
                // Only DoorFrameGlassBite depends on IsGlassBiteVisible here; TransomUndercut,
                // MidRail and HeaderElevation show the bottom edge on their own.
                return (Assembly is DoorFrameAssemblyViewModel dfVm) && (IsGlassBiteVisible && Assembly.Type == AssemblyType.DoorFrameGlassBite ||
                                                                        Assembly.Type == AssemblyType.DoorFrameTransomUndercut ||
                                                                        Assembly.Type == AssemblyType.DoorFrameMidRail ||
                                                                        Assembly.Type == AssemblyType.DoorFrameHeaderElevation);
            }

            set => SetProperty(ref _isBottomVisible, value);
        }

        /// <summary>
        /// The null-conditional chain yields false when no part is selected or the selection has no
        /// Part.
        /// </summary>
        public bool ShowSpacing => this.SelectedAssemblyPart?.Part?.Handling == PartHandling.Spacing;
        /// <summary>
        /// Both Optimize and AddDeduct handling turn this flag on.
        /// </summary>
        public bool ShowAddDeduct => this.SelectedAssemblyPart?.Part?.Handling == PartHandling.Optimize ||
                                     this.SelectedAssemblyPart?.Part?.Handling == PartHandling.AddDeduct;

        //splices
        public bool ShowSpliceAddDeduct => this.SelectedSplicePart?.Part?.Handling == PartHandling.Optimize ||
                                           this.SelectedSplicePart?.Part?.Handling == PartHandling.AddDeduct;

        public bool ShowSpliceSpacing => this.SelectedSplicePart?.Part?.Handling == PartHandling.Spacing;

        /// <summary>
        /// Quantity is shown for any selected splice part, whatever its handling.
        /// </summary>
        public bool ShowSpliceQuantity => this.SelectedSplicePart != null;


        /// <summary>
        /// Set from the request in OnNavigatedTo and read by the visibility getters.
        /// </summary>
        public DoorFrame DoorFrame { get; private set; }

        public void OnNavigatedFrom(NavigationContext context)
        {
            this.UnsubscribeEventHandlers();
        }

        public bool IsNavigationTarget(NavigationContext context)
        {
            // Returning true makes Prism reuse this instance for later navigations to the view, so
            // each new request arrives through OnNavigatedTo on the same object.
            return true;
        }


        public void EnableSpacing()
        {
        }


        public void EnableQuantity()
        {
        }


        public void EnableAddDeduct()
        {
        }

        public void EnableSpliceSpacing()
        {
        }

        public void EnableSpliceQuantity()
        {
        }

        public void EnableSpliceAddDeduct()
        {
        }


        /// <summary>
        /// Being async void, this can't be awaited by Prism; the try block catches failures after
        /// every await, shows the message and navigates back.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext context)
        {
            this.EnabledSaving = false;
            try
            {
                // The "request" parameter must be a DoorFrameAssemblyDetailNavigationRequest; any
                // other type, or a missing entry, throws and lands in the catch.
                var request = (DoorFrameAssemblyDetailNavigationRequest)context.Parameters["request"];
                Mode = request.Mode;
                VendorId = request.VendorId;
                // Vendor has to load before the assembly view model is built, because
                // Vendor.IsMetric is passed to the factory.
                this.Vendor = await _apiClient.Vendors.GetByIdAsync(this.VendorId);

                this.DoorFrame = request.DoorFrame;
                // LoadItems runs before the factory calls that receive this.Parts.
                await this.LoadItems(request.Parts);

                if (Mode == ModificationMode.Create)
                {
                    if (request.Assembly == null)
                    {
                        // With no source assembly, a fresh model is created from the request's
                        // AssemblyType.
                        var assembly = (DoorFrameAssembly)AssemblyFactory.Create(request.AssemblyType);
                        this.Assembly = AssemblyViewModelFactory.CreateForDoorFrameSystem(assembly, this.Vendor.IsMetric, this.Parts);
                        assembly.Profile = request.Assembly is DoorFrameComponentWithProfileViewModel vm ? vm.Profile : 0;
                    }
                    else
                    {
                        // When creating from an existing assembly, the copy gets a newly generated
                        // ObjectId in place of the source's Id.
                        var copy = (DoorFrameAssembly)request.Assembly.Model.DeepCopy();
                        copy.Id = ObjectId.GenerateNewId().ToString();
                        copy.Profile = request.Assembly is DoorFrameComponentWithProfileViewModel vm ? vm.Profile : 0;
                        this.Assembly = AssemblyViewModelFactory.CreateForDoorFrameSystem(copy, this.Vendor.IsMetric, this.Parts);
                    }

                    // Falls back to the display name of AssemblyType when the model carries no
                    // name, so the title has a name to show.
                    if (this.Assembly.Name == null)
                        this.Assembly.Name = request.AssemblyType.GetName();

                    Title = "Create " + this.Assembly.Name;
                }
                else
                {
                    // Edit mode works on a DeepCopy of request.Assembly.Model and keeps its Id.
                    var assembly = (DoorFrameAssembly)request.Assembly.Model.DeepCopy();
                    assembly.Profile = request.Assembly is DoorFrameComponentWithProfileViewModel vm ? vm.Profile : 0;
                    this.Assembly = AssemblyViewModelFactory.CreateForDoorFrameSystem(assembly, this.Vendor.IsMetric, this.Parts);
                    Title = "Edit Assembly - " + this.Assembly.Name;
                }

                // These assignments raise change notifications for the newly built assembly; a
                // null DoorFrame throws here and ends in the catch.
                this.IsGlassBiteVisible = this.DoorFrame.FrameType != DoorFrameType.Tuboflex;
                this.IsLeftVisible = IsGlassBiteVisible && this.Assembly.Type == AssemblyType.DoorFrameElevationLeft ||
                                     this.Assembly.Type == AssemblyType.DoorFrameGlassCystLeft;

                this.IsRightVisible = IsGlassBiteVisible && this.Assembly.Type == AssemblyType.DoorFrameElevationRight ||
                                      this.Assembly.Type == AssemblyType.DoorFrameGlassCystRight;

                this.IsBottomVisible = IsGlassBiteVisible && this.Assembly.Type == AssemblyType.DoorFrameGlassBite ||
                                       this.Assembly.Type == AssemblyType.DoorFrameTransomUndercut ||
                                       this.Assembly.Type == AssemblyType.DoorFrameMidRail ||
                                       this.Assembly.Type == AssemblyType.DoorFrameHeaderElevation;

                this.IsTopVisible = IsGlassBiteVisible && (this.Assembly.Type == AssemblyType.DoorFrameGlassBite ||
                                                           this.Assembly.Type == AssemblyType.DoorFrameX ||
                                                           this.Assembly.Type == AssemblyType.DoorFrameHeader ||
                                                           this.Assembly.Type == AssemblyType.DoorFrameHeaderElevation);

                this.ExecuteNewAssemblyPartCommand();

                // The CAD detail is fetched only when a detail file path exists, and the call is
                // made without await.
                if (Assembly.DetailFilePath != null)
                    FetchCadDetailAsynchronously();

                this.Vendor = await _apiClient.Vendors.GetByIdAsync(this.VendorId);
            }
            catch (Exception e)
            {
                messageDialog.ShowMessage(e.Message);
                WindowManager.GoBack();
            }
            finally
            {
                // Runs after success and after the catch alike, so saving is re-enabled in both
                // cases.
                this.EnabledSaving = true;
            }
           
        }
    }
}
