/*
 * Lists the ids of items chosen for a selective publish, grouped by kind, with stored resources
 * named by source name. Every list starts empty rather than null.
 */
using System.Collections.Generic;

namespace FendeVio.Api.Models;
public class PublishSelected
{
    public List<string> PartIds { get; set; } = new();
    public List<string> FramingSystemIds { get; set; } = new();
    public List<string> DoorFrameIds { get; set; } = new();
    public List<string> DoorLeafIds { get; set; } = new();
    public List<string> EntranceIds { get; set; } = new();
    public List<string> FinishIds { get; set; } = new();
    public List<string> StoredResourceSourceNames { get; set; } = new();
}
