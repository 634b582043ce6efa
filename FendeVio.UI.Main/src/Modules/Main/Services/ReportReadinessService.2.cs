/*
 * Decides whether the open job may go on to reporting, and makes sure the team has a "My Company"
 * contact. JobHasErrorsPrompt returns true, meaning errors, when there is no job data cache or
 * when sized elevations lack metadata, showing a message in that case. Otherwise it defers to the
 * error list service. EnsureMyCompanyContactAsync returns the stored contact, or builds one from
 * the current principal's user and the active dataset's company. It then saves the contact through
 * the API and records its id in the team settings.
 */
using System.Security.Claims;

using CalvaVex.MVVM.Dialogs;
using FendeVio.Core;
using FendeVio.Data.Services;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Services;

public class ReportReadinessService : IReportReadinessService
{
    private readonly IErrorListService _errorListService;
    private readonly IAppService _appService;
    private readonly IMessageDialog _messageDialog;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IApiClient _apiClient;
    private readonly IErrorLogger _errorLogger;

    public ReportReadinessService(
        IErrorListService errorListService,
        IAppService appService,
        IMessageDialog messageDialog,
        IUserSettingsService userSettingsService,
        IApiClient apiClient,
        IErrorLogger errorLogger)
    {
        _errorListService = errorListService;
        _appService = appService;
        _messageDialog = messageDialog;
        _userSettingsService = userSettingsService;
        _apiClient = apiClient;
        _errorLogger = errorLogger;
    }

    public bool JobHasErrorsPrompt()
    {
        // With no job data cache the job is treated as having errors.
        if (_appService.JobDataCache is null)
            return true;

        // Only elevations with positive width, height, quantity and panel count are expected to
        // have metadata. Zero-sized or zero-quantity ones are never reported.
        var missingMetadata = _appService.JobDataCache.Elevations.Values
            .Where(e => e.Metadata == null
                && e.Model.OriginalWidth > 0
                && e.Model.OriginalHeight > 0
                && e.Model.Quantity > 0
                && e.Model.NumberOfPanels > 0)
            .ToList();

        if (missingMetadata.Any())
        {
            var marks = string.Join(",\r\n", missingMetadata.Select(e => e.Mark));
            var msg = "The following elevation(s) failed to create metadata and may be missing data:"
                + "\r\n\r\n" + marks
                + "\r\n\r\nPlease regenerate these elevations (F5) or contact support if the issue persists.";
            _messageDialog.ShowMessage(msg, "Elevation Metadata Missing", true);
            // After the metadata message, the error list service is not consulted.
            return true;
        }

        return _errorListService.JobHasErrorsPrompt();
    }




    /// <summary>
    /// Returns the team's "My Company" directory contact, auto-creating it from the
    /// logged-in user + active job context if it doesn't exist.
    /// </summary>
    public async Task<Contact> EnsureMyCompanyContactAsync()
    {
        var current = _userSettingsService.MyCompanyContact;
        if (current is not null)
            return current;

        // Without team settings there is nowhere to record the new contact's id, so null is
        // returned and no contact is created.
        var team = _userSettingsService.TeamWbpSettings;
        if (team is null)
            return null;

        try
        {
            var seed = await BuildMyCompanySeedAsync();
            var saved = await _apiClient.Contacts.AddContactAsync(seed);
            // A save with no id returned leaves the team settings unchanged.
            if (saved is null || string.IsNullOrEmpty(saved.Id))
                return null;

            // The id is stored only after the API has created the contact, then the team settings
            // are persisted.
            team.MyCompanyContactId = saved.Id;
            await _userSettingsService.UpdateTeamWbpSettingsAsync(team);
            return saved;
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, showError: true);
            return null;
        }
    }

    /// <summary>
    /// Builds the seed contact for My Company: current user details + active job's
    /// company. Always returns a non-null contact (defaults filled in from whatever's
    /// available — currently a hard "My Company" name if nothing else is known).
    /// </summary>
    private async Task<Contact> BuildMyCompanySeedAsync()
    {
        var seed = new Contact { Type = ContactType.MyCompany };

        User user = null;
        try
        {
            // A failure reading the user from the principal is logged, and the seed is built
            // without user details.
            var principal = Thread.CurrentPrincipal;
            if (principal is not null)
                user = principal.GetUserFromPrincipal();
        }
        catch (Exception ex)
        {
            _errorLogger.Catch2(ex, showError: true);
        }

        if (user is not null)
        {
            // Trim removes the gap when a name part is missing. With both parts null, the name
            // becomes empty, so NonEmpty skips it for CompanyName.
            seed.Name = $"{user.FirstName} {user.LastName}".Trim();
            seed.Email = user.Email ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(user.PhoneNumber))
                seed.Phone = user.PhoneNumber;
        }

        // Prefer the active dataset's company name, falling back to the user's name.
        seed.CompanyName = NonEmpty(_appService.Dataset?.CompanyName)
            ?? NonEmpty(seed.Name)
            ?? "My Company";

        // The company lookup runs only when the dataset has a company id. A non-blank company
        // phone replaces the user's phone.
        var companyId = _appService.Dataset?.CompanyId;
        if (!string.IsNullOrEmpty(companyId))
        {
            try
            {
                var company = await _apiClient.Companies.GetCompanyAsync(companyId);
                if (company is not null)
                {
                    if (!string.IsNullOrWhiteSpace(company.Phone))
                        seed.Phone = company.Phone;
                    seed.Address = FormatAddressForContact(company.Address);
                }
            }
            catch (Exception ex)
            {
                // Company lookup is best-effort — keep building the seed from other
                // signals so an unreachable API doesn't block saving a My Company
                // contact entirely.
                _errorLogger.Catch2(ex, showError: true);
            }
        }

        return seed;
    }

    /// <summary>
    /// Example: Line1 "L1", City "C", State "S", PostalCode "Z", Country "CA" gives "L1\nC, S
    /// Z\nCA". With Country "usa", the last line is dropped.
    /// </summary>
    private static string FormatAddressForContact(Address address)
    {
        if (address is null)
            return string.Empty;

        var parts = new List<string>(4);

        if (!string.IsNullOrWhiteSpace(address.Line1))
            parts.Add(address.Line1.Trim());
        if (!string.IsNullOrWhiteSpace(address.Line2))
            parts.Add(address.Line2.Trim());

        var hasCity = !string.IsNullOrWhiteSpace(address.City);
        var hasState = !string.IsNullOrWhiteSpace(address.State);
        var hasZip = !string.IsNullOrWhiteSpace(address.PostalCode);

        if (hasCity || hasState || hasZip)
        {
            var cityState = hasCity && hasState
                ? $"{address.City.Trim()}, {address.State.Trim()}"
                : hasCity ? address.City.Trim()
                : hasState ? address.State.Trim()
                : string.Empty;

            // City/state and zip are joined with two spaces, and empty pieces are dropped, so a
            // lone zip yields just "Z".
            var cityStateZip = string.Join("  ", new[]
            {
                cityState,
                hasZip ? address.PostalCode.Trim() : string.Empty
            }.Where(s => !string.IsNullOrEmpty(s)));

            if (!string.IsNullOrEmpty(cityStateZip))
                parts.Add(cityStateZip);
        }

        // US is omitted; any other country is appended. Compared case-insensitively.
        if (!string.IsNullOrWhiteSpace(address.Country)
            && !string.Equals(address.Country, "US", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(address.Country, "USA", StringComparison.OrdinalIgnoreCase))
        {
            parts.Add(address.Country.Trim());
        }

        return string.Join("\n", parts);
    }

    /// <summary>
    /// Turns blank strings into null so they fall through the ?? chain that sets CompanyName.
    /// </summary>
    private static string NonEmpty(string s) => string.IsNullOrWhiteSpace(s) ? null : s;
}
