/*
 * A horizontal command that adds a single Y coordinate to the shared horizontal fields of its
 * base.
 */
namespace FendeVio.Models.Commands
{
    public class HorizontalCommand : HorizontalCommandBase
    {
        public double Y { get; set; }

        public HorizontalCommand()
        {
            CommandName = "HorizontalCommand";
        }
    }
}
