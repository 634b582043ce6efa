/*
 * CompanyNote adds an ObjectId, author and creation time to the note text from NewCompanyNote.
 * Company.DeepCopy calls its internal DeepCopy for each note.
 */
using MongoDB.Bson;

namespace FendeVio.Models
{
    public class CompanyNote : NewCompanyNote
    {
        public CompanyNote(ObjectId id, string note, string createdBy, DateTime createdAt) : base(note)
        {
            Id = id;
            CreatedBy = createdBy;
            CreatedAt = createdAt;
        }

        public ObjectId Id { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Each value is a string, an ObjectId or a DateTime, so rebuilding the note through the
        /// constructor fully copies it.
        /// </summary>
        internal CompanyNote DeepCopy()
        {
            return new CompanyNote(
                Id,
                Note,
                CreatedBy,
                CreatedAt);
        }
    }
}
