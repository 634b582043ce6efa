/*
 * Roles a contact can hold, from architect to customer, plus Other.
 */
namespace FendeVio.Models
{
    public enum ContactType
    {
        Architect,
        Contractor,
        SubContractor,
        Fabricator,
        Supplier,
        Customer,
        Other
    }
}
