using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Services;

/// <summary>
/// Main-module precondition checks before opening CALVOBEX reports.
/// </summary>
public interface IReportReadinessService
{
    /// <summary>
    /// Checks whether the current job appears to have errors. If so, prompts the user and returns
    /// <see langword="true"/>.
    /// </summary>
    bool JobHasErrorsPrompt();

    /// <summary>
    /// Returns the contact marked as the user's own company, creating one through the contacts
    /// dialog when no such contact exists. Returns <see langword="null"/> if the user cancels that
    /// dialog.
    /// </summary>
    Task<Contact> EnsureMyCompanyContactAsync();
}
