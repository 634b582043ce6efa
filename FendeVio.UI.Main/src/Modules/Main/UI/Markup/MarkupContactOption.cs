using FendeVio.CommonModels;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Markup
{
    public sealed class MarkupContactOption
    {
        public MarkupContactOption(MarkupContactSource source, string label, Contact? contact)
        {
            Source = source;
            Label = label;
            Contact = contact;
        }

        public MarkupContactSource Source { get; }
        public string Label { get; }
        public Contact? Contact { get; }

        /// <summary>
        /// Only the My Company option needs a contact to be selectable; free text and any other source are
        /// always enabled.
        /// </summary>
        public bool IsEnabled => Source switch
        {
            MarkupContactSource.None => true,
            MarkupContactSource.MyCompany => Contact != null,
            _ => true,
        };
    }
}
