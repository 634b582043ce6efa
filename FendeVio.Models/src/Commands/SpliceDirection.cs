namespace FendeVio.Models.Commands;

/// <summary>
/// Which receptor a receptor splice is for: the index a receptor SpliceCommand's Selection holds
/// (0 the sill receptor, 1 the head receptor).
/// </summary>
public enum SpliceDirection
{
    Sill = 0,
    Head = 1
}
