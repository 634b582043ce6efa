/*
 * Request body listing the thumbnail keys to read together; Keys starts as an empty list.
 */
using System.Collections.Generic;

namespace FendeVio.Api.Models;

public class BatchThumbnailRequest
{
    public List<string> Keys { get; set; } = new();
}
