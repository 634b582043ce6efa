/*
 * Holds one HorizontalPositionWrapper, which is given at construction and can be replaced later
 * through the public setter.
 */
namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    public class EditHorizontalCommandRequest
    {
        public EditHorizontalCommandRequest(HorizontalPositionWrapper wrapper)
        {
            Wrapper = wrapper;
        }

        public HorizontalPositionWrapper Wrapper { get; set; }
    }
}
