/*
 * CoverPageAttribute is one anchored title and body entry on a cover page. The isTitleBlockEntity
 * flag is false unless it is passed.
 */
namespace FendeVio.Models
{
    public class CoverPageAttribute : MongoModel
    {
        public CoverPageAttribute(
            string anchor,
            string title,
            string body,
            bool isTitleBlockEntity = false)
        {
            Anchor = anchor;
            Title = title;
            Body = body;
            IsTitleBlockEntity = isTitleBlockEntity;
        }

        public string Anchor { get; set; }

        public string Title { get; set; }

        public string Body { get; set; }

        public bool IsTitleBlockEntity { get; set; }
    }
}
