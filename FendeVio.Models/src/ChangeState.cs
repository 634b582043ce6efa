/*
 * Marks an item as added, modified or removed.
 */
namespace FendeVio.Models
{
    public enum ChangeState { Added, Modified, Removed }
}
