/*
 * Holds a title block's file name and raw file bytes, both optional.
 */
namespace FendeVio.Models
{
    public class TitleBlock : MongoModel
    {
        public string? FileName { get; set; }

        public byte[]? Bytes { get; set; }
    }
}
