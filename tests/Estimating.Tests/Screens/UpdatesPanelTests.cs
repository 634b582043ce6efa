/*
 * Tests of the updates panel view model over an API client built from dispatch proxies. The client
 * answers only its UpdatePosts property, and that service routes calls by method name to a
 * function the test supplies. One test loads the newest post and steps to an older one; the other
 * fails the summaries call and checks the empty state and the logged error. The Logger class here
 * is also used by other test classes to collect reported exceptions.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.PatchNotes.Updates;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>
/// Holds the proxy and the logger shared with other screen tests, plus the helpers that build an
/// update-posts API from a function.
/// </summary>
public class UpdatesPanelTests
{
    /// <summary>Answers the update-post calls from a list; every other call of the API client fails.</summary>
    public class FakeApi : DispatchProxy
    {
        /// <summary>
        /// A call with no handler set throws NotSupportedException carrying the method's name, so
        /// an unexpected call surfaces as an exception that names it.
        /// </summary>
        public Func<MethodInfo, object?[]?, object?> Handler = (m, _) => throw new NotSupportedException(m.Name);
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) => Handler(targetMethod!, args);
    }

    internal sealed class Logger : IErrorLogger
    {
        public List<Exception> Caught { get; } = new();
        public Task Catch(Exception e, bool showMessage = true) { Caught.Add(e); return Task.CompletedTask; }
        public Task Log(Exception e, Dictionary<string, object> data = null) => Task.CompletedTask;
        public void LogSync(Exception e, Dictionary<string, object> data = null) { }
        /// <summary>
        /// Catch and Catch2 both record, so Caught counts exceptions reported either way; the Log
        /// methods discard what they receive.
        /// </summary>
        public void Catch2(Exception e, bool showMessage = true, Dictionary<string, object> data = null) => Caught.Add(e);
        public Task LogEventForAnalysis(string message, Dictionary<string, object> data = null) => Task.CompletedTask;
    }

    private static IApiClient Api(Func<string, object?[]?, object?> posts)
    {
        var updatePosts = DispatchProxy.Create<IUpdatePostsService, FakeApi>();
        ((FakeApi)(object)updatePosts).Handler = (m, a) => posts(m.Name, a);
        var api = DispatchProxy.Create<IApiClient, FakeApi>();
        ((FakeApi)(object)api).Handler = (m, a) => m.Name == "get_UpdatePosts" ? updatePosts : throw new NotSupportedException(m.Name);
        return api;
    }

    /// <summary>
    /// Title is the id and AppVersion is "16." + id, so post "2" shows the version label 16.2.
    /// </summary>
    private static UpdatePostView View(string id, string body) =>
        new() { Post = new UpdatePost { Id = id, Title = id, MarkdownBody = body, AppVersion = "16." + id } };

    [Fact]
    public async Task Load_shows_the_latest_post_and_older_goes_to_the_next_summary()
    {
        var summaries = new List<UpdatePostSummary> { new() { Id = "2" }, new() { Id = "1" } };
        var vm = new UpdatesPanelViewModel(Api((name, args) => name switch
        {
            "GetSummariesAsync" => Task.FromResult(summaries),
            "GetLatestAsync" => Task.FromResult(View("2", "newest")),
            "GetAsync" => Task.FromResult(View((string)args![0]!, "post " + args[0])),
            _ => throw new NotSupportedException(name),
        }), new Logger());

        await vm.LoadAsync();

        Assert.False(vm.IsEmpty);
        Assert.Equal("newest", vm.MarkdownBody);
        Assert.Equal("16.2", vm.VersionLabel);
        Assert.True(vm.HasMultiplePosts);
        Assert.True(vm.OlderPostCommand.CanExecute());
        Assert.False(vm.NewerPostCommand.CanExecute());

        // Summaries are listed newest first. Moving older selects "1" and fetches it with
        // GetAsync, which answers "post " + id.
        vm.OlderPostCommand.Execute();

        Assert.Equal("1", vm.SelectedSummary.Id);
        Assert.Equal("post 1", vm.MarkdownBody);
        Assert.False(vm.OlderPostCommand.CanExecute());
        Assert.True(vm.NewerPostCommand.CanExecute());
    }

    [Fact]
    public async Task A_failing_summaries_call_leaves_the_empty_state_and_is_logged()
    {
        var logger = new Logger();
        var vm = new UpdatesPanelViewModel(Api((name, _) => name == "GetSummariesAsync"
            ? Task.FromException<List<UpdatePostSummary>>(new InvalidOperationException("offline"))
            : throw new NotSupportedException(name)), logger);

        await vm.LoadAsync();

        Assert.True(vm.IsEmpty);
        Assert.False(vm.IsBusy);
        Assert.Single(logger.Caught);
    }
}
