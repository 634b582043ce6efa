/*
 * NewCompanyNote holds only the text of a note. CompanyNote extends it.
 */
namespace FendeVio.Models
{
    public class NewCompanyNote
    {
        public NewCompanyNote(string note)
        {
            Note = note;
        }

        public string Note { get; set; }
    }
}
