/*
 * Hatch pattern choices, each with a fixed stored number.
 */
namespace FendeVio.Entities
{
    public enum HatchPattern
    {
        None = 0,
        Solid = 1,
        DiagonalB = 2,
        Cross = 3,
        DiagonalF = 5
    }
}
