/*
 * One command on an elevation, identified by name and index, with its panel range, vertical
 * positions, quantity, alternates and component parts.
 */
namespace FendeVio.Entities
{
    public class ElevationCommand
    {
        public int Id { get; set; }
        public int ElevationId { get; set; }
        public bool IsAlternate { get; set; }
        public string CommandName { get; set; }
        public int Index { get; set; }
        public string Label { get; set; }
        public int Panel { get; set; }
        public int EndPanel { get; set; }
        public int Quantity { get; set; }
        public string Width { get; set; }
        public double Y { get; set; }
        public double EndY { get; set; }
        public string Alt1 { get; set; }
        public string Alt2 { get; set; }
        public IntList Panels { get; set; }
        public ComponentPartList ComponentParts { get; set; }

        public ElevationCommand()
        {
            // Panels starts empty so callers can add to it at once; ComponentParts stays null
            // until assigned.
            this.Panels = new IntList();
        }
    }
}
