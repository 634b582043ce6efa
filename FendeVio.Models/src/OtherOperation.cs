/*
 * Holds one operation as an op name, a path and a value of any type.
 */
namespace FendeVio.Models;

public class OtherOperation
{
    public object Value { get; set; }
    public string Path { get; set; }
    public string Op { get; set; }
}
