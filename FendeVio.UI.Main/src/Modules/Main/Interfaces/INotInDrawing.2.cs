namespace FendeVio.Modules.Main.Interfaces
{
    // Implemented by view models that can be flagged as not being in the drawing.
    public interface INotInDrawing
    {
        /// <summary>
        /// Settable, so both the view and other code can change the flag.
        /// </summary>
        bool IsNotInDrawing { get; set; }
    }
}
