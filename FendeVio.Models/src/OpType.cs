/*
 * Three kinds of change, numbered 0 to 2 in declaration order.
 */
namespace FendeVio.Models
{
    public enum OpType
    {
        Add,
        Modify,
        Remove
    }
}
