/*
 * Declares an empty internal class with no members or behaviour.
 */
namespace FendeVio.Models.Json
{
    internal class ModelChangeConverter
    {
    }
}
