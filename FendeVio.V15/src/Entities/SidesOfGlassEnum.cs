/*
 * Bit flags, one per glass side, that combine: Top | Left gives 9.
 */
using System;

namespace FendeVio.Entities
{
    [Flags]
    public enum SidesOfGlassEnum
    {
        None = 0,
        Top = 1,
        Right = 2,
        Bottom = 4,
        Left = 8,
    }
}
