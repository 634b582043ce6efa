/*
 * Checks whether the open job is ready for reporting and supplies a "My Company" contact.
 * JobHasErrorsPrompt first looks for elevations that have valid size, quantity and panels but no
 * metadata. If it finds any, it shows a dialog naming their marks; otherwise it defers to the
 * error list service. EnsureMyCompanyContactAsync returns the saved contact. Failing that, it
 * builds one from the signed-in user, the dataset's company and the company record from the API,
 * adds it through the API and stores its id in the team settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using CalvaVex.MVVM.Dialogs;
using Microsoft.Extensions.Logging;
using FendeVio.Models;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;

namespace FendeVio.Modules.Main.Services
{
    public class ReportReadinessService : IReportReadinessService
    {
        private readonly IErrorListService _errorListService;
        private readonly IAppService _appService;
        private readonly IMessageDialog _messageDialog;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IApiClient _apiClient;
        private readonly IErrorLogger _errorLogger;

        public ReportReadinessService(IErrorListService errorListService, IAppService appService, IMessageDialog messageDialog, IUserSettingsService userSettingsService, IApiClient apiClient, IErrorLogger errorLogger)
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
            // With no job data loaded, this returns true, the same result as when errors are
            // found.
            if (_appService.JobDataCache == null)
                return true;

            // Elevations that lack metadata but should have it:
            //   valid dimensions + quantity + panels.
            // Elevations that are genuinely incomplete are excluded — the standard
            // errors panel covers those.
            var metadataMissing = _appService.JobDataCache.Elevations.Values
                .Where(e => e.Metadata == null
                         && e.Model.OriginalWidth  > 0
                         && e.Model.OriginalHeight > 0
                         && e.Model.Quantity       > 0
                         && e.Model.NumberOfPanels > 0)
                .ToList();

            if (metadataMissing.Any())
            {
                // Example: marks E1 and E2 are listed as "E1,\r\nE2".
                var marks = string.Join(",\r\n", metadataMissing.Select(e => e.Mark));
                var msg = "The following elevation(s) failed to create metadata and may be missing data:\r\n\r\n"
                        + marks
                        + "\r\n\r\nPlease regenerate these elevations (F5) or contact support if the issue persists.";
                _messageDialog.ShowMessage(msg, "Elevation Metadata Missing", true);
                // Returning here skips the error list prompt, so only this dialog is shown.
                return true;
            }

            return _errorListService.JobHasErrorsPrompt();
        }

        // WBP-10793: returns the "My Company" contact, seeding from the
        // current dataset company + signed-in user when missing.
        public async Task<Contact> EnsureMyCompanyContactAsync()
        {
            // An existing contact is returned without any API call.
            var current = _userSettingsService.MyCompanyContact;
            if (current != null)
                return current;

            var team = _userSettingsService.TeamWbpSettings;
            // Without team settings there is nowhere to store the new id, so no contact is
            // created.
            if (team == null)
                return null;

            try
            {
                var seed = await BuildMyCompanySeedAsync();
                var saved = await _apiClient.Contacts.AddContactAsync(seed);
                // A contact returned without an id is not recorded in the settings.
                if (saved == null || string.IsNullOrEmpty(saved.Id))
                    return null;
                team.MyCompanyContactId = saved.Id;
                await _userSettingsService.UpdateTeamWbpSettingsAsync(team);
                return saved;
            }
            catch (Exception ex)
            {
                // Any failure while seeding, adding or saving is logged and yields null.
                _errorLogger.Catch2(ex);
                return null;
            }
        }

        private async Task<Contact> BuildMyCompanySeedAsync()
        {
            var contact = new Contact
            {
                Type = ContactType.Other
            };

            // Signed-in user from the current thread principal.
            User user = null;
            try
            {
                // A failure reading the principal is logged and leaves the contact without user
                // details.
                var principal = Thread.CurrentPrincipal;
                if (principal != null)
                    user = principal.GetUserFromPrincipal();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch2(ex);
            }

            if (user != null)
            {
                // Trim drops the separating space when one name part is missing, e.g. a first name
                // with a null last name.
                contact.Name  = (user.FirstName + " " + user.LastName).Trim();
                contact.Email = user.Email ?? "";
                if (!string.IsNullOrWhiteSpace(user.PhoneNumber))
                    contact.Phone = user.PhoneNumber;
            }

            // NonEmpty lets the chain fall through: the dataset company name, then the user's
            // name, then the literal.
            contact.CompanyName = NonEmpty(_appService.Dataset?.CompanyName) ?? NonEmpty(contact.Name) ?? "My Company";

            var companyId = _appService.Dataset?.CompanyId;
            if (!string.IsNullOrEmpty(companyId))
            {
                try
                {
                    var company = await _apiClient.Companies.GetCompanyAsync(companyId);
                    if (company != null)
                    {
                        // The company phone replaces the user's phone when present.
                        if (!string.IsNullOrWhiteSpace(company.Phone))
                            contact.Phone = company.Phone;
                        // Overwrites the address even when the company has none, which gives an
                        // empty string.
                        contact.Address = FormatAddressForContact(company.Address);
                    }
                }
                catch (Exception ex)
                {
                    _errorLogger.Catch2(ex);
                }
            }

            return contact;
        }

        /// <summary>
        /// Lines are joined with "\n". Example: city C, state S and postal code Z give "C, S  Z",
        /// with two spaces before the code.
        /// </summary>
        private static string FormatAddressForContact(Address address)
        {
            if (address == null)
                return "";

            var lines = new List<string>(4);
            if (!string.IsNullOrWhiteSpace(address.Line1))
                lines.Add(address.Line1.Trim());
            if (!string.IsNullOrWhiteSpace(address.Line2))
                lines.Add(address.Line2.Trim());

            var hasCity  = !string.IsNullOrWhiteSpace(address.City);
            var hasState = !string.IsNullOrWhiteSpace(address.State);
            var hasZip   = !string.IsNullOrWhiteSpace(address.PostalCode);
            if (hasCity || hasState || hasZip)
            {
                var cityState = hasCity && hasState
                    ? address.City.Trim() + ", " + address.State.Trim()
                    : hasCity
                        ? address.City.Trim()
                        : (hasState ? address.State.Trim() : "");
                var city = string.Join("  ", new[] { cityState, hasZip ? address.PostalCode.Trim() : "" }
                    .Where(s => !string.IsNullOrEmpty(s)));
                if (!string.IsNullOrEmpty(city))
                    lines.Add(city);
            }

            // A country of US or USA, in any case, is omitted; any other country becomes the last
            // line.
            if (!string.IsNullOrWhiteSpace(address.Country) &&
                !string.Equals(address.Country, "US", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(address.Country, "USA", StringComparison.OrdinalIgnoreCase))
                lines.Add(address.Country.Trim());

            return string.Join("\n", lines);
        }

        /// <summary>
        /// Turns blank or whitespace into null so it works with ??.
        /// </summary>
        private static string NonEmpty(string s) =>
            string.IsNullOrWhiteSpace(s) ? null : s;
    }
}
