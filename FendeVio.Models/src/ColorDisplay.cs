/*
 * Selects true color (0) or black-and-white (1) display.
 */
namespace FendeVio.Models;

public enum ColorDisplay
{
    TrueColor = 0,
    BlackAndWhite = 1
}
