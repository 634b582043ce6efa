/*
 * Pairs an anchor name with raw image bytes as a stored model.
 */
using Newtonsoft.Json;

namespace FendeVio.Models;

public class ImageMapping : MongoModel
{
    public ImageMapping(string anchor, byte[] bytes)
    {
        Anchor = anchor;
        Bytes = bytes;
    }

    public string Anchor { get; set; }

    public byte[] Bytes { get; set; }
}
