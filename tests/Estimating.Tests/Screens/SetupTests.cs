/*
 * Walks the first-run setup wizard through its view models: welcome, the cloud notice, vendor
 * choice, terms and completion. The region manager, api client and user settings service are
 * DispatchProxy fakes answering by member name; they record navigations, region clears, vendor
 * copies and saved settings into lists the asserts read. A real Prism EventAggregator carries the
 * terms agreement and the open-job request, so subscribers can count them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CalvaVex.MVVM.Dialogs;
using Estimating.Tests.UiMain;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Setup;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

public class SetupTests
{
    /// <summary>
    /// Creates a T whose every call reaches handler as the member name and arguments; unmatched
    /// members answer null.
    /// </summary>
    private static T Proxy<T>(System.Func<string, object?[]?, object?> handler)
    {
        var proxy = System.Reflection.DispatchProxy.Create<T, UpdatesPanelTests.FakeApi>();
        ((UpdatesPanelTests.FakeApi)(object)proxy!).Handler = (m, a) => handler(m.Name, a);
        return proxy;
    }

    [Fact]
    public void The_wizard_goes_from_welcome_through_vendors_to_complete_and_the_terms_step_records_the_agreement()
    {
        var navigated = new List<string>();
        var cleared = new List<string>();
        // RequestNavigate is recorded as "region/view". The region collection hands back a region
        // fake for any call, and that region's RemoveAll records the name given to the
        // collection's indexer (ra[0]), so clearing EditorPopUpRegion is logged as that name.
        var regions = Proxy<IRegionManager>((name, a) => name switch
        {
            "RequestNavigate" => Record(navigated, $"{a![0]}/{a[1]}"),
            "get_Regions" => Proxy<IRegionCollection>((n, ra) =>
                Proxy<IRegion>((rn, _) => { if (rn == "RemoveAll") cleared.Add((string)ra![0]!); return null; })),
            _ => null,
        });
        var existing = new Vendor("x", "House Brand");
        var predefined = new List<Vendor> { new("p1", "Kawneer"), new("p2", "Tubelite") };
        var copied = new List<string>();
        // CopyPredefinedAsync records the id it is given and answers a vendor whose id is that id
        // plus "-copy".
        var api = Proxy<IApiClient>((name, _) => name == "get_Vendors"
            ? Proxy<IVendorsService>((n, a) => n switch
            {
                "GetPredefinedAsync" => Task.FromResult(predefined),
                "GetAllAsync" => Task.FromResult(new List<Vendor> { existing }),
                "CopyPredefinedAsync" => Task.FromResult(new Vendor(Record(copied, (string)a![0]!)! + "-copy", "copy")),
                _ => null,
            })
            : null);
        var events = new EventAggregator();
        var agreed = 0;
        // agreed counts publishes of UserAgreedToTermsEvent, so the test can check the terms step
        // raises it once.
        events.GetEvent<UserAgreedToTermsEvent>().Subscribe(() => agreed++);
        var dialog = new RecordingMessageDialog();

        // The welcome step and the cloud notice each navigate once, giving the first two recorded
        // navigations.
        new SetupWelcomeViewModel(regions).NextCommand.Execute(null);
        new ThisCloudBasedSoftwareViewModel(regions, api, new UpdatesPanelTests.Logger(), events).NextCommand.Execute();

        var vendors = new SetupVendorsViewModel(api, regions, dialog, events);
        vendors.OnNavigatedTo(null!);
        Assert.Equal(predefined, vendors.AvailableVendors);
        // Next stays disabled until at least one vendor is selected.
        Assert.False(vendors.NextCommand.CanExecute());
        vendors.SelectedVendors.Add(predefined[1]);
        Assert.True(vendors.NextCommand.CanExecute());
        vendors.NextCommand.Execute();

        Assert.Empty(dialog.Shown);
        // Only the selected Tubelite (p2) is copied; the vendor the user already has is not passed
        // to CopyPredefinedAsync.
        Assert.Equal(new[] { "p2" }, copied);
        Assert.Equal(new[] { "SetupWizardRegion/ThisCloudBasedSoftwareView", "SetupWizardRegion/SetupVendorsView", "SetupWizardRegion/SetupCompleteView" }, navigated);

        var settings = new RoamingUserSettings("u1");
        var saved = new List<RoamingUserSettings>();
        var userSettings = Proxy<IUserSettingsService>((name, a) => name switch
        {
            "GetRoamingUserSettings" => Task.FromResult(settings),
            "UpdateRoamingUserSettings" => Record(saved, (RoamingUserSettings)a![0]!),
            _ => null,
        });
        var terms = new TermsAndPrivacyViewModel(regions, userSettings, new UpdatesPanelTests.Logger(), events);
        // The terms step's Next is enabled only after IAgreeIsChecked is set.
        Assert.False(terms.NextCommand.CanExecute());
        terms.IAgreeIsChecked = true;
        terms.NextCommand.Execute();

        Assert.Null(terms.ErrorMessage);
        // The same settings object the service returned is saved, now with Terms set; then the
        // popup region is cleared and the agreement event fires once.
        Assert.Same(settings, Assert.Single(saved));
        Assert.NotNull(settings.Terms);
        Assert.Equal(new[] { "EditorPopUpRegion" }, cleared);
        Assert.Equal(1, agreed);
    }

    [Fact]
    public void A_failed_fetch_of_the_predefined_vendors_is_shown_and_the_vendors_step_is_not_left_busy()
    {
        // GetPredefinedAsync answers a faulted task, standing for a request with no connection.
        var api = Proxy<IApiClient>((name, _) => name == "get_Vendors"
            ? Proxy<IVendorsService>((n, _) => n == "GetPredefinedAsync"
                ? Task.FromException<List<Vendor>>(new System.Net.Http.HttpRequestException("No connection"))
                : null)
            : null);
        var dialog = new RecordingMessageDialog();
        var vendors = new SetupVendorsViewModel(api, Proxy<IRegionManager>((_, _) => null), dialog, new EventAggregator());

        vendors.OnNavigatedTo(null!);

        // After the failure IsBusy is back to false, no vendor list is set and the exception's
        // message is shown once.
        Assert.False(vendors.IsBusy);
        Assert.Null(vendors.AvailableVendors);
        Assert.Equal("No connection", Assert.Single(dialog.Shown).Message);
    }

    [Fact]
    public void Finishing_the_wizard_with_a_sample_job_closes_it_and_asks_to_open_that_job()
    {
        var cleared = new List<string>();
        var regions = Proxy<IRegionManager>((name, a) => name == "get_Regions"
            ? Proxy<IRegionCollection>((n, ra) => Proxy<IRegion>((rn, _) => { if (rn == "RemoveAll") cleared.Add((string)ra![0]!); return null; }))
            : null);
        var events = new EventAggregator();
        var opened = new List<string>();
        events.GetEvent<FendeVio.Modules.Main.UI.PatchNotes.RequestOpenJobEvent>().Subscribe(r => opened.Add(r.JobId));
        var complete = new SetupCompleteViewModel(regions, null!, events) { SampleJobId = "sample1", HasSampleJob = true };

        // Finishing with HasSampleJob clears the popup region and publishes RequestOpenJobEvent
        // carrying SampleJobId.
        complete.FinishCommand.Execute();

        Assert.Equal(new[] { "EditorPopUpRegion" }, cleared);
        Assert.Equal(new[] { "sample1" }, opened);
    }

    /// <summary>
    /// Returns the item it adds, so a handler can record a call and answer with the same value in
    /// one expression.
    /// </summary>
    private static T Record<T>(List<T> list, T item)
    {
        list.Add(item);
        return item;
    }
}
