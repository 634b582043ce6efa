/*
 * Lets a model carry a read-write flag marking it not in the drawing.
 */
namespace FendeVio.Modules.Main.Interfaces;

public interface INotInDrawing
{
    bool IsNotInDrawing { get; set; }
}
