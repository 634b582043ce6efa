/*
 * Carries the company name text to search by; no validation is declared.
 */
namespace FendeVio.Api.Models;

public class SearchCompaniesRequest
{
    public string Name { get; set; }
}
