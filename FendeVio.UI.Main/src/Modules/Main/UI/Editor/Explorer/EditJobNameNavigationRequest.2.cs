/*
 * Immutable carrier for a job name, set once through the constructor.
 */
namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    public class EditJobNameNavigationRequest
    {
        public string Name { get; }

        public EditJobNameNavigationRequest(string name)
        {
            Name = name;
        }
    }
}
