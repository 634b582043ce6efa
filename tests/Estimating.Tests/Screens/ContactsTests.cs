/*
 * Builds the contact editor and the contacts list against recording fakes, then checks what a save
 * sends to the contacts service. It also checks how each save moves the team's "my company"
 * contact id. Setup wires one team settings object through the settings fake, so every assertion
 * on Team sees what the view models wrote to it. The editor is created by reflection, navigated to
 * with a request, and saved by running its SaveCommand.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CalvaVex.MVVM.Dialogs;
using FendeVio.Data.Contracts;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.UI.Contacts;
using Prism.Commands;
using Prism.Regions;
using Xunit;

namespace Estimating.Tests.Screens;

/// <summary>The contact editor and the contacts list, as the module creates them (the editor is internal).</summary>
public class ContactsTests
{
    /// <summary>
    /// A message dialog whose prompts all return Answer. Answer defaults to false, so every prompt
    /// is declined unless a test sets it. Only WarningPrompt counts its calls in Asked.
    /// </summary>
    private sealed class Dialog : IMessageDialog
    {
        public bool Answer;
        public int Asked;
        public void ShowMessage(string message, string title = "") { }
        public void ShowError(string title, string message) { }
        public void ShowError(string title, Exception exception) { }
        public void ShowException(Exception exception) { }
        public bool Prompt(string message, string title) => Answer;
        public bool WarningPrompt(string message, string title) { Asked++; return Answer; }
        public System.Collections.Generic.Dictionary<string, string> InputModal(string title, System.Collections.Generic.Dictionary<string, string> fields, string buttonText, string validationErrorMessage) => null;
        public void SocketException() { }
        public bool? CutsFromLongestOrShortestPrompt() => null;
    }

    private sealed class Setup
    {
        /// <summary>
        /// This one TeamWbpSettings instance is what the TeamWbpSettings getter returns. Changes to
        /// MyCompanyContactId therefore show up here directly.
        /// </summary>
        public readonly TeamWbpSettings Team = new("team-1", null);
        public readonly Fake Contacts, Settings, Windows;
        public readonly ContactsTests.Dialog Prompts = new();
        public readonly IApiClient Api;
        public readonly IUserSettingsService UserSettings;
        public readonly IWindowManager WindowManager;

        public Setup(string? myCompanyId)
        {
            Team.MyCompanyContactId = myCompanyId;
            var contacts = Fake.Of<IContactsService>(out Contacts);
            // AddContactAsync answers with a contact that has id "new-1" and the sent company
            // name. That id is how tests see the added contact being adopted as my company.
            Contacts.On("AddContactAsync", a => Task.FromResult(new Contact { Id = "new-1", CompanyName = ((Contact)a![0]!).CompanyName }));
            Api = Fake.Of<IApiClient>(out var api);
            api.On("get_Contacts", _ => contacts);
            UserSettings = Fake.Of<IUserSettingsService>(out Settings);
            Settings.On("get_TeamWbpSettings", _ => Team);
            WindowManager = Fake.Of<IWindowManager>(out Windows);
        }

        public object Editor(ModificationMode mode, ContactViewModel? contact, bool isMyCompany = false)
        {
            // The editor type is resolved by full name from the assembly that holds
            // ContactViewModel, then built with the API client, user settings and dialog, in that
            // constructor order.
            var type = typeof(ContactViewModel).Assembly.GetType("FendeVio.UI.Main.UI.Contacts.ContactItemViewModel")!;
            dynamic editor = Activator.CreateInstance(type, Api, UserSettings, Prompts)!;
            ((IWindowManagerAware)editor).WindowManager = WindowManager;
            // The navigation request carries the mode, the contact to edit or copy, and the
            // my-company flag. OnNavigatedTo is what loads them into the editor.
            var parameters = new NavigationParameters { { "request", new ContactItemViewNavigationRequest(mode, contact, isMyCompany) } };
            ((INavigationAware)editor).OnNavigatedTo(new NavigationContext(null, new Uri("ContactItemView", UriKind.Relative), parameters));
            return editor;
        }

        /// <summary>
        /// Reads the editor's Contact property by reflection, because the editor type is only known
        /// at run time.
        /// </summary>
        public static ContactViewModel ContactOf(object editor) => (ContactViewModel)editor.GetType().GetProperty("Contact")!.GetValue(editor)!;

        public static void Save(object editor) => ((DelegateCommand)editor.GetType().GetProperty("SaveCommand")!.GetValue(editor)!).Execute();
    }

    [Fact]
    public void A_new_contact_marked_my_company_is_added_and_becomes_the_teams_my_company()
    {
        var setup = new Setup(myCompanyId: null);
        var editor = setup.Editor(ModificationMode.Create, null, isMyCompany: true);
        Setup.ContactOf(editor).CompanyName = "Glass & Co";

        Setup.Save(editor);

        // The added contact goes out with no id, so the id comes from the service's reply
        // ("new-1"). The team setting is then set to that reply id.
        var added = (Contact)setup.Contacts.Calls.Single(c => c.Name == "AddContactAsync").Args![0]!;
        Assert.Null(added.Id);
        Assert.Equal("Glass & Co", added.CompanyName);
        Assert.Equal("new-1", setup.Team.MyCompanyContactId);
        Assert.Contains(setup.Settings.Calls, c => c.Name == "UpdateTeamWbpSettings");
        // GoBack hands back the saved contact view model, now carrying the service's id and the
        // my-company flag.
        var back = (ContactViewModel)setup.Windows.Calls.Single(c => c.Name == "GoBack").Args![0]!;
        Assert.Equal("new-1", back.Id);
        Assert.True(back.IsMyCompany);
    }

    [Fact]
    public void Editing_works_on_a_copy_and_unchecking_my_company_clears_the_team_setting()
    {
        var setup = new Setup(myCompanyId: "C-7");
        // The list row is marked my company, and its id "c-7" differs only in case from the stored
        // "C-7".
        var row = new ContactViewModel(new Contact { Id = "c-7", CompanyName = "Old" }) { IsMyCompany = true };
        var editor = setup.Editor(ModificationMode.Edit, row);
        var edited = Setup.ContactOf(editor);
        edited.CompanyName = "New";
        edited.IsMyCompany = false;

        Setup.Save(editor);

        // The row passed in keeps "Old", so the editor edited a copy, not the caller's view model.
        Assert.Equal("Old", row.CompanyName);
        var update = setup.Contacts.Calls.Single(c => c.Name == "UpdateContactAsync");
        // UpdateContactAsync receives the id first and the edited contact second.
        Assert.Equal("c-7", update.Args![0]);
        Assert.Equal("New", ((Contact)update.Args[1]!).CompanyName);
        // Ids match case-insensitively, so the stored "C-7" was this contact.
        Assert.Null(setup.Team.MyCompanyContactId);
    }

    [Fact]
    public void Declining_to_replace_another_my_company_keeps_it_but_the_save_stands()
    {
        var setup = new Setup(myCompanyId: "other");
        // The team already names "other" as my company, so saving this contact as my company asks
        // to replace it. The dialog's default false declines.
        var editor = setup.Editor(ModificationMode.Edit, new ContactViewModel(new Contact { Id = "c-1" }) { IsMyCompany = true });

        Setup.Save(editor);

        // One warning prompt was shown, the stored id stayed "other", yet the update and GoBack
        // still happened.
        Assert.Equal(1, setup.Prompts.Asked);
        Assert.Equal("other", setup.Team.MyCompanyContactId);
        Assert.Contains(setup.Contacts.Calls, c => c.Name == "UpdateContactAsync");
        Assert.Contains(setup.Windows.Calls, c => c.Name == "GoBack");
    }

    [Fact]
    public void A_contact_copied_for_a_new_one_loses_its_id_and_is_added()
    {
        var setup = new Setup(myCompanyId: null);
        // Create mode with a source contact is a copy: the logo bytes carry over, but the id must
        // not.
        var source = new ContactViewModel(new Contact { Id = "c-1", CompanyName = "Src", Logo = new byte[] { 1, 2 } });
        var editor = setup.Editor(ModificationMode.Create, source);

        Setup.Save(editor);

        // The source keeps "c-1", so the copy's id was cleared on a separate object.
        Assert.Equal("c-1", source.Id);
        var added = (Contact)setup.Contacts.Calls.Single(c => c.Name == "AddContactAsync").Args![0]!;
        Assert.Null(added.Id);
        Assert.Equal(new byte[] { 1, 2 }, added.Logo);
        Assert.DoesNotContain(setup.Contacts.Calls, c => c.Name == "UpdateContactAsync");
        Assert.Null(setup.Team.MyCompanyContactId);
    }

    [Fact]
    public async Task The_list_marks_my_company_and_a_committed_cell_edit_saves_its_row()
    {
        // "c-2" is the team's my company, which the list must reflect when it marks loaded rows.
        var setup = new Setup(myCompanyId: "c-2");
        setup.Contacts.On("GetAllContactsAsync", _ => Task.FromResult(new System.Collections.Generic.List<Contact>
        {
            new() { Id = "c-1", CompanyName = "A" }, new() { Id = "c-2", CompanyName = "B" },
        }));
        var list = new ContactsListViewModel(setup.Api, setup.UserSettings, setup.Prompts);

        await list.LoadContactsAsync();
        list.Contacts[0].Phone = "555";
        // The list saves one row by id after a cell edit. The sent contact carries the new phone,
        // and the save also asks the settings service to replace my company if this contact is the
        // current one.
        await list.SaveContactAsync("c-1");

        // Only the row whose id matches the team setting is marked, giving false then true in load
        // order.
        Assert.Equal(new[] { false, true }, list.Contacts.Select(c => c.IsMyCompany));
        var update = setup.Contacts.Calls.Single(c => c.Name == "UpdateContactAsync");
        Assert.Equal("555", ((Contact)update.Args![1]!).Phone);
        Assert.Contains(setup.Settings.Calls, c => c.Name == "ReplaceMyCompanyContactIfCurrent");
    }
}
