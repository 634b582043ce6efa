/*
 * Tests the error list view model over a job with one elevation: building rows from the error
 * service and toggling a silenced code. Each dependency is a dispatch proxy that answers only the
 * member the screen reads. The patch client records every job sent to UpdateJob.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Core;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Errors;
using Prism.Events;
using Xunit;

namespace Estimating.Tests.Screens;

public class ErrorListTests
{
    [Fact]
    public void Silencing_a_warning_code_saves_it_with_the_job_and_the_rebuilt_list_shows_it_silenced()
    {
        var elevation = new Elevation { Id = "e1", Code = "A1", Name = "Lobby" };
        var job = new Job { Elevations = new List<Elevation> { elevation }, SilencedCodes = new List<string>() };
        var errors = new List<JobError>
        {
            new("W1", "warning", "fix", ErrorSeverity.Warning) { ElevationId = "e1" },
            new("E1", "error", "fix", ErrorSeverity.Error),
        };
        var saved = new List<Job>();

        var errorList = DispatchProxy<IErrorListService>((name, _) => name == "get_JobErrors" ? errors : null);
        var app = DispatchProxy<IAppService>((name, _) => name == "get_Job" ? job : null);
        // Records the job passed to UpdateJob and returns a completed task, so each save is
        // counted without a server.
        var patch = DispatchProxy<IJobPatchClient>((name, args) =>
        {
            if (name == "UpdateJob") saved.Add((Job)args![0]!);
            return Task.CompletedTask;
        });
        var api = DispatchProxy<IApiClient>((name, _) => name == "get_JobPatchClient" ? patch : null);

        var vm = new ErrorListViewModel(errorList, app, new UpdatesPanelTests.Logger(), api, new EventAggregator());
        // Opening builds the rows from the error service's errors and the job's elevations.
        vm.Opening();

        Assert.Equal(new[] { "E1", "W1" }, vm.ErrorList.Select(r => r.Code));
        // Rows tied to an elevation show its mark and name; rows with no elevation id show N/A.
        Assert.Equal("A1 (Lobby)", vm.ErrorList.Single(r => r.Code == "W1").ElevationName);
        Assert.Equal("N/A", vm.ErrorList.Single(r => r.Code == "E1").ElevationName);

        // Silencing adds the code to the job's silenced codes, saves the job once and rebuilds the
        // list.
        vm.SilenceUnsilenceErrorCode("W1");

        Assert.Equal(new[] { "W1" }, job.SilencedCodes);
        Assert.Single(saved);
        var row = vm.ErrorList.Single(r => r.Code == "W1");
        Assert.True(row.Silenced);
        Assert.Equal(ErrorSeverity.Silenced, row.GridSeverity);
        // The row keeps its own severity; only the grid severity shows it as silenced.
        Assert.Equal(ErrorSeverity.Warning, row.Severity);

        // A second call on the same code removes it again.
        vm.SilenceUnsilenceErrorCode("W1");

        Assert.Empty(job.SilencedCodes);
        Assert.Equal(ErrorSeverity.Warning, vm.ErrorList.Single(r => r.Code == "W1").GridSeverity);
    }

    private static T DispatchProxy<T>(System.Func<string, object?[]?, object?> handler)
    {
        var proxy = System.Reflection.DispatchProxy.Create<T, UpdatesPanelTests.FakeApi>();
        ((UpdatesPanelTests.FakeApi)(object)proxy!).Handler = (m, a) => handler(m.Name, a);
        return proxy;
    }
}
