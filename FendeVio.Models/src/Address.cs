/*
 * Plain postal address with string fields only. DeepCopy builds a new Address holding the same
 * strings, and since strings are immutable, changing a property on either object never affects the
 * other.
 */
namespace FendeVio.Models
{
    /// <summary>
    /// Postal address of a company.
    /// </summary>
    public class Address
    {
        public string Line1 { get; set; }

        public string Line2 { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string PostalCode { get; set; }

        public string Country { get; set; }

        public Address DeepCopy()
        {
            return new Address
            {
                Line1 = Line1,
                Line2 = Line2,
                City = City,
                State = State,
                PostalCode = PostalCode,
                Country = Country
            };
        }
    }
}
