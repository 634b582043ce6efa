using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models
{
    /// <summary>
    /// Used for managing when we need to replace an image in the titleblock
    /// </summary>
    public class ImageMapping : MongoModel
    {
        /// <summary>
        /// Anchor names the title-block spot whose image Bytes replaces.
        /// </summary>
        public ImageMapping(string anchor, byte[] bytes)
        {
            Anchor = anchor;
            Bytes = bytes;
        }

        public string Anchor { get; set; }
        public byte[] Bytes { get; set; }


    }
}
