/*
 * Declares the basic shape of a framing system: its id, its owning job, its components keyed by
 * component id, and a details directory.
 */
using Newtonsoft.Json;

namespace FendeVio.Entities
{
    public interface ISystem
    {
        int Id { get; set; }
        int JobId { get; set; }
        ComponentDictionary Components { get; }
        string DetailsDirectory { get; set; }
    }
}
