/*
 * Describes a user's contact profile, keyed by a Mongo ObjectId string, with DataAnnotations rules
 * that only take effect when the model is validated; the properties are nullable, so an
 * unvalidated instance can carry null or empty values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
    public class User
    {
        public User() { }

        /// <summary>
        /// Sets only the id, names and email; JobTitle and PhoneNumber are marked required but stay
        /// null until assigned.
        /// </summary>
        public User(string id, string firstName, string lastName, string email)
        {
            Id = id;
            FirstName = firstName;
            LastName = lastName;
            Email = email;
        }

        /// <summary>
        /// Userid from AspNetUsers
        /// </summary>
        [BsonRepresentation(BsonType.ObjectId)]
        public string? Id { get; set; }

        [Required]
        [StringLength(50, MinimumLength = 2)]
        public string? FirstName { get; set; }

        [Required]
        [StringLength(50)]
        public string? LastName { get; set; }

        [Required]
        [EmailAddress]
        public string? Email { get; set; }

        [Required]
        [StringLength(50)]
        public string? JobTitle { get; set; }

        [Required]
        [StringLength(30)]
        public string? PhoneNumber { get; set; }

        [StringLength(20)]
        public string? FaxNumber { get; set; }
        public DateTime LastModified { get; set; }
    }
}
