/*
 * Tests the parts screens: the part types editor, the series tag filter, the metric part form's
 * length check and, in PartNumbersSearchTests, the part number search filter. The view models run
 * against DispatchProxy fakes whose handler answers each call by member name, and the asserts read
 * the lists those handlers fill. The search filter is checked by compiling the expression its
 * descriptor builds over a one-property row and running it on a single value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Estimating.Tests.UiMain;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.UI.Parts;
using Xunit;

namespace Estimating.Tests.Screens;

// The add-part dialog and the parts picker stay out of the build (see the project's "not yet built");
// the part types editor of the parts window and the picker's series filter rule run here.
public class PartsTests
{
    /// <summary>
    /// Creates a T whose every call is passed to handler as the member name and its arguments.
    /// Property getters arrive as "get_" names, and any member the handler doesn't match gets null.
    /// </summary>
    private static T Proxy<T>(System.Func<string, object?[]?, object?> handler)
    {
        var proxy = System.Reflection.DispatchProxy.Create<T, UpdatesPanelTests.FakeApi>();
        ((UpdatesPanelTests.FakeApi)(object)proxy!).Handler = (m, a) => handler(m.Name, a);
        return proxy;
    }

    [Fact]
    public void Adding_a_part_type_saves_the_users_types_without_the_standard_ones_and_refuses_a_repeat()
    {
        // Each list sent to UpdateAsync is recorded as a copy, so a later change to the view
        // model's own list cannot alter what was sent.
        var sent = new List<List<string>>();
        // The user's saved types (Pipe) and the standard types come from separate members, which
        // lets the test tell them apart in what is saved.
        var partTypes = Proxy<IPartTypesService>((name, a) => name switch
        {
            "GetAsync" => Task.FromResult(new List<string> { "Pipe" }),
            "get_StandardPartTypes" => new[] { "Mullion", "Head" },
            "UpdateAsync" => Record(sent, (List<string>)a![0]!),
            _ => null,
        });
        // The part types fake is reachable only through the PartTypes property of the api fake.
        var api = Proxy<IApiClient>((name, _) => name == "get_PartTypes" ? partTypes : null);
        var dialog = new RecordingMessageDialog();
        var vm = new AddPartTypeViewModel(null!, dialog, new UpdatesPanelTests.Logger(), api);

        // Loading lists the saved types first and the standard ones after them.
        vm.OnNavigatedTo(null!);
        Assert.Equal(new[] { "Pipe", "Mullion", "Head" }, vm.PartTypeList.Select(p => p.Type));

        vm.NewPartType = "T";
        // The one-character name is refused by CanExecute, so nothing is added or sent.
        Assert.False(vm.AddCommand.CanExecute(null));
        vm.NewPartType = "Tube";
        vm.AddCommand.Execute(null);

        Assert.Equal("Tube", vm.SelectedPartType.Type);
        Assert.Equal("", vm.NewPartType);
        // Only the user's types go to UpdateAsync; the standard Mullion and Head are left out of
        // the saved list.
        Assert.Equal(new[] { "Pipe", "Tube" }, Assert.Single(sent));

        vm.NewPartType = "Pipe";
        vm.AddCommand.Execute(null);
        // A repeat of an existing name sends nothing more and shows exactly one message.
        Assert.Single(sent);
        Assert.Equal("Part Type already exists", Assert.Single(dialog.Shown).Message);
    }

    [Fact]
    public void A_series_filter_value_matches_any_tag_of_the_row_and_an_empty_one_matches_untagged_rows()
    {
        var tagged = new[] { "Trifab", "451T" };

        // Matching ignores case but compares whole tags, so a longer value such as "Trifab VG"
        // fails against the "Trifab" tag.
        Assert.True(SeriesTagFilter.Matches(tagged, "trifab"));
        Assert.True(SeriesTagFilter.Matches(tagged, "451T"));
        Assert.False(SeriesTagFilter.Matches(tagged, "Trifab VG"));
        Assert.False(SeriesTagFilter.Matches(null!, "Trifab"));

        // A row with null or empty tags passes a null or empty filter value, while a null value
        // rejects a tagged row.
        Assert.True(SeriesTagFilter.Matches(null!, null!));
        Assert.True(SeriesTagFilter.Matches(new string[0], ""));
        Assert.False(SeriesTagFilter.Matches(tagged, null!));
    }

    [Fact]
    public void A_metric_part_form_checks_the_loaded_length_against_the_metric_limit()
    {
        var part = new FendeVio.Models.Part(null, "v1") { Handling = FendeVio.Models.PartHandling.Optimize, Length = 50000f };

        var form = new PartFormViewModel(part, true);

        // A length of 50000 under Optimize handling, in a form built with true, gives no Length
        // error.
        Assert.Empty(form.GetErrors(nameof(PartFormViewModel.Length)).Cast<string>());
    }

    /// <summary>
    /// Returns a finished task, so it can stand as the answer to UpdateAsync.
    /// </summary>
    private static Task Record(List<List<string>> sent, List<string> types)
    {
        sent.Add(types.ToList());
        return Task.CompletedTask;
    }
}

public class PartNumbersSearchTests
{
    public sealed class Row
    {
        public string? PartNumbersSearchText { get; set; }
    }

    /// <summary>
    /// Builds a Row parameter, has the descriptor make the filter body over it, compiles a lambda
    /// and runs it on a row holding partNumbers.
    /// </summary>
    private static bool Passes(object search, string? partNumbers)
    {
        var descriptor = new FendeVio.Modules.Main.UI.PartNumbersSearchFilterDescriptor { Value = search };
        var row = System.Linq.Expressions.Expression.Parameter(typeof(Row));
        var body = descriptor.CreateFilterExpression(row);
        return (bool)System.Linq.Expressions.Expression.Lambda(body, row).Compile().DynamicInvoke(new Row { PartNumbersSearchText = partNumbers })!;
    }

    [Fact]
    public void A_part_number_search_matches_any_listed_number_with_or_without_its_punctuation()
    {
        // Numbers are newline-separated; "452" matches the second line on its own.
        Assert.True(Passes("452", "451-T\n452-A"));
        Assert.True(Passes("451t", "451-T\n452-A"));
        // Hyphens are ignored on both sides: "451t" and "45-1" match "451-T", while a search of
        // only hyphens matches nothing.
        Assert.True(Passes("45-1", "451-T"));
        Assert.False(Passes("--", "451-T"));
        Assert.False(Passes("999", "451-T\n452-A"));
        // A whitespace-only search lets the row pass, but a null number list fails any real
        // search.
        Assert.True(Passes(" ", "451-T"));
        Assert.False(Passes("451", null));
    }
}
