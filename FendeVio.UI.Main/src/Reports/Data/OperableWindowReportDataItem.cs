/*
 * Carries one operable window row for a report: its size, count, elevation and glass details. One
 * constructor sets them all, and public setters leave each one editable afterwards. As a record,
 * two items compare equal when every property matches.
 */
namespace FendeVio.Reports.Data
{
    public record OperableWindowReportDataItem
    {
        /// <summary>
        /// Arguments are positional, and their order differs from the property order. The glass
        /// description comes before the label text, which lands in GlassLabel, and the glass type
        /// comes last.
        /// </summary>
        public OperableWindowReportDataItem(
            string description,
            string label,
            double width,
            double height,
            double quantity,
            string elevationId,
            string elevationMark,
            string elevationDescription,
            string glassDescription,
            string showLabel,
            string glassType)
        {
            this.Description = description;
            this.Label = label;
            this.Width = width;
            this.Height = height;
            this.Quantity = quantity;
            this.ElevationId = elevationId;
            this.ElevationMark = elevationMark;
            this.ElevationDescription = elevationDescription;
            this.GlassType = glassType;
            this.GlassDescription = glassDescription;
            this.GlassLabel = showLabel;
        }

        public string Description { get; set; }
        public string Label { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Quantity { get; set; }
        public string ElevationId { get; set; }
        public string ElevationMark { get; set; }
        public string ElevationDescription { get; set; }
        public string GlassType { get; set; }
        public string GlassDescription { get; set; }
        public string GlassLabel { get; set; }
    }
}
