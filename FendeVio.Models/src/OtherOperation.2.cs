/*
 * Holds one operation as an untyped value, a path and an operation name.
 */
namespace FendeVio.Models;

public class OtherOperation
{
    public object Value { get; set; }
    public string Path { get; set; }
    public string Op { get; set; }
}
