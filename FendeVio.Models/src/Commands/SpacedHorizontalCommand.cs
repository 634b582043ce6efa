/*
 * A horizontal command that carries a Count; its constructor replaces the name set by the base
 * with its own.
 */
namespace FendeVio.Models.Commands
{
    public class SpacedHorizontalCommand : HorizontalCommandBase
    {
        public SpacedHorizontalCommand()
        {
            CommandName = "SpacedHorizontalCommand";
        }

        public int Count { get; set; }
    }
}
