/*
 * Edits a sliding window template. Both constructors pass the template to the base view model and
 * then force a horizontal divide and the Sliding type. ToModel copies the edited values into a new
 * SlidingWindowTemplate, and GenerateCharacteristicsDescription rebuilds a short text summary of
 * the panels and their directions.
 */
using System.Linq;
using FendeVio.Models;

namespace FendeVio.UI.Main.UI.OperableWindows
{
    public class SlidingWindowTemplateViewModel : StandardPanelWindowTemplateViewModel
    {
        public SlidingWindowTemplateViewModel(SlidingWindowTemplate wt) : base(wt)
        {
            // These are assigned after the base constructor runs, so they replace any divide or
            // type it set from the template.
            this.Divide = Orientation.Horizontal;
            this.Type = OperableWindowTemplateType.Sliding;
        }

        /// <summary>
        /// Accepts any operable template, so a model of another template type comes back from
        /// ToModel as a SlidingWindowTemplate; the divide and type are forced here as well.
        /// </summary>
        public SlidingWindowTemplateViewModel(OperableWindowTemplate wt) : base(wt)
        {
            this.Divide = Orientation.Horizontal;
            this.Type = OperableWindowTemplateType.Sliding;
        }

        public override OperableWindowTemplate ToModel()
        {
            // Panels are saved in DisplayIndex order, not in the order the collection holds them.
            var ret = new SlidingWindowTemplate(this.Description)
            {
                DatasetId = DatasetId,
                Id = Id,
                Description = this.Description,
                ShowLabel = this.ShowLabel,
                Type = this.Type,
                DefaultProfile = this.DefaultProfile,
                WidthDeduct = this.WidthDeduct,
                HeightDeduct = this.HeightDeduct,
                Divide = this.Divide,
                WindowPanels = this.WindowPanels.OrderBy(wp => wp.DisplayIndex).Select(wp => wp.ToModel()).ToList(),
                LeftGlassBite = this.LeftGlassBite,
                RightGlassBite = this.RightGlassBite,
                TopGlassBite = this.TopGlassBite,
                BottomGlassBite = this.BottomGlassBite
            };
            return ret;
        }

        public override void GenerateCharacteristicsDescription()
        {
            // Cleared first, so an empty panel list leaves an empty description.
            this.CharacteristicsDescription = "";
            // With several panels, the count prefix is written once and then one symbol per panel
            // in collection order: three panels None, Left, Right give "3 Panels: x←→". One panel
            // gives, for example, "Single Panel: →". A Side outside the five handled values adds
            // no symbol.
            for (var i = 0; i < this.WindowPanels.Count; i++)
            {
                var wp = this.WindowPanels[i];
                if (this.WindowPanels.Count > 1)
                {
                    if (i == 0)
                    {
                        this.CharacteristicsDescription += $"{this.WindowPanels.Count} Panels: ";
                    }
                    if (wp.Side == Side.None)
                    {
                        this.CharacteristicsDescription += "x";
                    }
                    else if (wp.Side == Side.Left)
                    {
                        this.CharacteristicsDescription += "←";
                    }
                    else if (wp.Side == Side.Right)
                    {
                        this.CharacteristicsDescription += "→";
                    }
                    else if (wp.Side == Side.Top)
                    {
                        this.CharacteristicsDescription += "↑";
                    }
                    else if (wp.Side == Side.Bottom)
                    {
                        this.CharacteristicsDescription += "↓";
                    }
                }
                else if (this.WindowPanels.Count == 1)
                {
                    this.CharacteristicsDescription = "Single Panel: ";
                    if (wp.Side == Side.None)
                    {
                        this.CharacteristicsDescription += "x";
                    }
                    else if (wp.Side == Side.Left)
                    {
                        this.CharacteristicsDescription += "←";
                    }
                    else if (wp.Side == Side.Right)
                    {
                        this.CharacteristicsDescription += "→";
                    }
                    else if (wp.Side == Side.Top)
                    {
                        this.CharacteristicsDescription += "↑";
                    }
                    else if (wp.Side == Side.Bottom)
                    {
                        this.CharacteristicsDescription += "↓";
                    }
                }
            }
        }
    }
}
