/*
 * Enumerates the fields a report header can show, drawn from job, personal, company, architect,
 * developer and contractor data, with Description attributes supplying the display text. Every
 * number is explicit and the numbers do not follow declaration order, so moving a member leaves
 * its value intact, while renumbering one changes what an already stored number maps to.
 */
using System.ComponentModel;

namespace FendeVio.Models;

/// <summary>
/// Specifies the job field to show in the header.
/// </summary>
public enum ReportHeaderField
{
    /// <summary>
    /// None is zero, so a default value selects no field.
    /// </summary>
    [Description("(None)")]
    None = 0,

    [Description("Custom Text")]
    StaticText = 1,

    // Job fields
    [Description("Job: Name")]
    JobName = 2,
    [Description("Job: Estimator")]
    JobEstimator = 3,
    [Description("Job: Bid Date")]
    JobBidDate = 4,
    [Description("Job: Status")]
    JobStatus = 5,
    [Description("Job: Finish")]
    JobFinish = 6,
    [Description("Job: Vendor")]
    JobVendorName = 7,
    [Description("Job: Company")]
    JobCompany = 8,
    [Description("Job: Phone")]
    JobPhone = 9,
    /// <summary>
    /// JobEmail is 15 because 10 to 14 belong to the company fields below.
    /// </summary>
    [Description("Job: Email")]
    JobEmail = 15,

    // User's settings (personal)
    [Description("My: Name")]
    MyPersonalName = 16,
    [Description("My: Phone")]
    MyPersonalPhone = 17,
    [Description("My: Email")]
    MyPersonalEmail = 18,

    // User's settings (company)
    [Description("My: Company")]
    MyCompany = 10,
    /// <summary>
    /// MyName through MyAddress describe the company despite their names.
    /// </summary>
    [Description("My: Company Contact")]
    MyName = 11,
    [Description("My: Company Phone")]
    MyPhone = 12,
    [Description("My: Company Email")]
    MyEmail = 13,
    [Description("My: Company Address")]
    MyAddress = 14,

    // Architect info
    [Description("Architect: Company")]
    ArchitectCompany = 20,
    /// <summary>
    /// Each outside party uses its own block of ten: Company at the base, then Name, Phone, Email
    /// and Address.
    /// </summary>
    [Description("Architect: Name")]
    ArchitectName = 21,
    [Description("Architect: Phone")]
    ArchitectPhone = 22,
    [Description("Architect: Email")]
    ArchitectEmail = 23,
    [Description("Architect: Address")]
    ArchitectAddress = 24,

    // Developer info
    [Description("Developer: Company")]
    DeveloperCompany = 30,
    [Description("Developer: Name")]
    DeveloperName = 31,
    [Description("Developer: Phone")]
    DeveloperPhone = 32,
    [Description("Developer: Email")]
    DeveloperEmail = 33,
    [Description("Developer: Address")]
    DeveloperAddress = 34,

    // Contractor info
    [Description("Contractor: Company")]
    ContractorCompany = 40,
    [Description("Contractor: Name")]
    ContractorName = 41,
    [Description("Contractor: Phone")]
    ContractorPhone = 42,
    [Description("Contractor: Email")]
    ContractorEmail = 43,
    [Description("Contractor: Address")]
    ContractorAddress = 44
}
