/*
 * Immutable holder of one name string, set once through its constructor.
 */
namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    public class EditJobNameNavigationRequest
    {
        public EditJobNameNavigationRequest(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
