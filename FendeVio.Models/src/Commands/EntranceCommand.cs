/*
 * Places an entrance, identified by an ObjectId string and a code, over a run of panels from
 * StartPanel to EndPanel. When EndPanel was never set, it falls back to StartPanel, which gives a
 * single-panel entrance. IsMultiPanel and AppliesToPanel both read that resolved value.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;

namespace FendeVio.Models.Commands
{
    public class EntranceCommand : ElevationCommand
    {
        public const string CommandName = "EntranceCommand";

        public EntranceCommand()
        {
            base.CommandName = CommandName;
        }

        [BsonRepresentation(BsonType.ObjectId)]
        public string EntranceId { get; set; }
        public string Code { get; set; }
        public int StartPanel { get; set; }

        /// <summary>
        /// Null means EndPanel was never set; the getter then reports StartPanel.
        /// </summary>
        private int? _endPanel;
        public int EndPanel
        {
            get
            {
                // Example: StartPanel 3 with no EndPanel gives EndPanel 3, so IsMultiPanel is
                // false and only panel 3 matches.
                return _endPanel ?? StartPanel;
            }
            set
            {
                _endPanel = value;
            }
        }

        /// <summary>
        /// Computed on each read and kept out of both the stored document and Newtonsoft JSON.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [BsonIgnore]
        public bool IsMultiPanel => EndPanel > StartPanel;

        /// <summary>
        /// Every panel from StartPanel up to EndPanel, inclusive, counts as a match.
        /// </summary>
        public bool AppliesToPanel(int panelNumber)
        {
            // If EndPanel is set below StartPanel, for example 5 and 2, both tests can never hold
            // at once, so no panel matches.
            return panelNumber >= StartPanel && panelNumber <= EndPanel;
        }
    }
}
