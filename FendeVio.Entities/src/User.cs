/*
 * Holds a user's identity and contact details and builds a display name from them.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FendeVio.Entities
{
    public class User
    {
        public int Id { get; set; }
        [Obsolete]
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string JobTitle { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string Uid { get; set; }
        public string LicenseEmail { get; set; }

        public string FullName
        {
            // When LastName is null, empty or whitespace, the result is FirstName alone, which may
            // itself be null; otherwise the two names are joined by one space, so "X" and "Y" give
            // "X Y".
            get { return string.IsNullOrWhiteSpace(LastName) ? FirstName : FirstName + " " + LastName; }
        }
    }
}
