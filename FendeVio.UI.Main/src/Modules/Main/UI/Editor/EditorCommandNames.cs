/*
 * Holds an editor command name as a string constant.
 */
namespace FendeVio.Modules.Main.UI.Editor
{
    public class EditorCommandNames
    {
        /// <summary>
        /// The value is spelled the same as the constant's name.
        /// </summary>
        public const string CreateVendorCommand = "CreateVendorCommand";
    }
}
