/*
 * Holds two quick-tip flags, both true on construction; the rakes flag is nullable.
 */
namespace FendeVio.Models
{
    public class RoamingQuickTipSettings : MongoModel
    {
        public RoamingQuickTipSettings()
        {
            ShowEntrancesCanSpanPanelsTip = true;
            ShowRakesTip = true;
        }

        public bool ShowEntrancesCanSpanPanelsTip { get; set; }

        public bool? ShowRakesTip { get; set; }
    }
}
