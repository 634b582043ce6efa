using System.Reflection;
using Xunit;
using CalvaVex.MVVM.Dialogs;
using Estimating.Tests.Server;
using FendeVio.Data.Services;
using FendeVio.Data.Services.SignalR;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor.DocumentsEmptyState;
using FendeVio.Modules.Main.UI.Jobs;
using FendeVio.UI.Common.Prism;
using Prism.DryIoc;
using Prism.Ioc;
using Prism.Regions;

namespace Estimating.Tests.App;

/// <summary>
/// The way from the editor to a job: the jobs list and the editor's documents empty state, built by
/// the program's container (as the view-model locator builds them) after what sign-in registers at run
/// time (the API client, the hub connection and the team link service over it, the dataset), against the
/// API stand-in.
/// </summary>
public class JobsListTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "jobs-list-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        try { Directory.Delete(_folder, recursive: true); } catch (IOException) { }
    }

    /// <summary>Answers the calls a test names; every other call answers null.</summary>
    public class Answers : DispatchProxy
    {
        /// <summary>
        /// Keyed by method name alone, so all overloads of a name share one answer; the answer
        /// receives the call's arguments as passed.
        /// </summary>
        public Dictionary<string, Func<object?[]?, object?>> On { get; } = new();

        protected override object? Invoke(MethodInfo? method, object?[]? args)
            => On.TryGetValue(method!.Name, out var answer) ? answer(args) : null;
    }

    private static T Proxy<T>(out Answers answers) where T : class
    {
        // DispatchProxy.Create returns an object of a generated class that derives from Answers
        // and implements T, so casting it through object reaches the very table its calls consult.
        var proxy = DispatchProxy.Create<T, Answers>();
        answers = (Answers)(object)proxy;
        return proxy;
    }

    private async Task<(DryIocContainerExtension Container, ApiClient Api)> SignedInAsync(StandIn server, IMessageDialog? dialog = null)
    {
        var container = ProgramServices.Build(_folder);
        // The fake dialog is registered before any view model is resolved, so the view models
        // built later receive it.
        if (dialog != null)
        {
            container.RegisterInstance(dialog);
        }
        // One session gives both the API client and the dataset, and the hub connection is then
        // opened for that dataset's id.
        var (api, dataset) = await server.SessionAsync("team-1", "session-1");
        container.RegisterInstance<IApiClient>(api);
        container.RegisterInstance(api);
        container.RegisterInstance(await server.HubAsync(dataset.Id, "session-1"));
        container.RegisterSingleton<ITeamLinkService, TeamLinkService>();
        // Set on the shared app service, so the view models resolved afterwards see the signed-in
        // dataset.
        container.Resolve<IAppService>().Dataset = dataset;
        return (container, api);
    }

    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 500 && !done(); i++)
        {
            await Task.Delay(20);
        }
    }

    [Fact]
    public async Task The_jobs_list_shows_the_servers_jobs_and_saves_its_filters_through_the_registered_settings_service()
    {
        await using var server = await StandIn.StartAsync();
        var (container, api) = await SignedInAsync(server);
        await api.Jobs.CreateAsync(new Job { Name = "Lobby" });
        await api.Jobs.CreateAsync(new Job { Name = "Tower" });
        var vm = container.Resolve<JobsListViewModel>();

        // Only the parameters matter here; the navigation service and URI are passed as null, and
        // the "request" entry carries the job list request the view model reads.
        vm.OnNavigatedTo(new NavigationContext(null!, null!, new NavigationParameters { { "request", new JobListNavigationRequest(new User()) } }));
        await Until(() => !vm.IsInitilizing);

        // The names are sorted before comparing, so the test does not depend on the order in which
        // the list shows the jobs.
        Assert.Equal(new[] { "Lobby", "Tower" }, vm.AllJobsCollection.Select(j => j.Name).Order());
        Assert.NotNull(container.Resolve<IUserSettingsService>().RoamingUserSettings);

        vm.ShowPinnedOnly = true;
        // Navigating away is what saves the filters, so the loop polls the server's roaming
        // settings until ShowPinnedOnly reads true or the 500 tries run out.
        vm.OnNavigatedFrom(null!);
        bool? saved = null;
        for (var i = 0; i < 500 && saved != true; i++)
        {
            await Task.Delay(20);
            saved = (await api.RoamingUserSettings.GetAsync()).JobListFilterSettings.ShowPinnedOnly;
        }

        Assert.True(saved);
    }

    [Fact]
    public async Task Copying_a_listed_job_copies_the_job_fetched_by_its_id_and_opens_the_copy()
    {
        await using var server = await StandIn.StartAsync();
        var dialog = Proxy<IMessageDialog>(out var dialogAnswers);
        // The input modal answers with its "Job Name" field filled, as if the user had typed the
        // copy's name.
        dialogAnswers.On["InputModal"] = _ => new Dictionary<string, string> { { "Job Name", "Lobby copy" } };
        var (container, api) = await SignedInAsync(server, dialog);
        var source = await api.Jobs.CreateAsync(new Job { Name = "Lobby", Estimator = "Pat" });
        var vm = container.Resolve<JobsListViewModel>();
        string? opened = null;
        vm.WindowManager = Proxy<IWindowManager>(out var windows);
        // The first argument of GoBack is taken as the id of the job the copy opens.
        windows.On["GoBack"] = args => opened = (string)args![0]!;
        // The jobs are loaded directly, without a navigation, so SelectedJob can be set from the
        // list straight away.
        await vm.LoadJobsData();

        vm.SelectedJob = vm.AllJobsCollection.Single();
        vm.CopyJobCommand.Execute();
        await Until(() => opened != null);

        // A different id shows a new job was created; fetching it by that id shows the name came
        // from the dialog and the estimator from the source job.
        Assert.NotEqual(source.Id, opened);
        var copy = (await api.Jobs.GetByJobIdAsync(opened!)).Job;
        Assert.Equal("Lobby copy", copy.Name);
        Assert.Equal("Pat", copy.Estimator);
    }

    [Fact]
    public async Task The_documents_empty_state_lists_the_servers_newest_jobs()
    {
        await using var server = await StandIn.StartAsync();
        var (container, api) = await SignedInAsync(server);
        // Created out of date order, so the expected Third, Second, First can only come from
        // sorting on LastModified, newest first.
        foreach (var (name, day) in new[] { ("Second", 2), ("Third", 3), ("First", 1) })
        {
            await api.Jobs.CreateAsync(new Job { Name = name, LastModified = new DateTime(2026, 1, day) });
        }
        var vm = container.Resolve<DocumentsEmptyStateViewModel>();

        // Becoming visible is what starts the load; HasJobs turns true once the jobs have arrived.
        vm.OnVisibilityChanged(true);
        await Until(() => vm.HasJobs);

        Assert.Equal(new[] { "Third", "Second", "First" }, vm.VisibleJobs.Select(j => j.Name));
    }
}
