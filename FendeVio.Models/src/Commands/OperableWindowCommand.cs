/*
 * Links an operable window template id with the glass location labels it applies to.
 */
using System.Collections.Generic;

namespace FendeVio.Models.Commands
{
    public class OperableWindowCommand : ElevationCommand
    {
        public string OperableWindowTemplateId { get; set; }
        public List<string> GlassLocationLabels { get; set; } = new List<string>();

        public OperableWindowCommand()
        {
            CommandName = "OperableWindowCommand";
        }

        /// <summary>
        /// The given list reference replaces the empty default, so a null argument leaves
        /// GlassLocationLabels null.
        /// </summary>
        public OperableWindowCommand(List<string> selectedLites, string windowTemplateId)
        {
            CommandName = "OperableWindowCommand";
            OperableWindowTemplateId = windowTemplateId;
            GlassLocationLabels = selectedLites;
        }
    }
}
