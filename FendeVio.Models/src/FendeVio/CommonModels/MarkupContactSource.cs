/*
 * Which contact a markup comes from, including none.
 */
namespace FendeVio.CommonModels;

public enum MarkupContactSource
{
    None,
    MyCompany,
    Architect,
    Developer,
    Contractor,
}
