/*
 * Gathers the header shown on a report: job name, purchase order numbers, an optional logo, eight
 * label and value slots, and vendor and contact details. The constructor takes only the job name
 * and glass PO number and blanks every slot. All other values come from an object initializer,
 * which runs after the constructor and so overrides those blanks.
 */
namespace FendeVio.Reports.Data
{
    public class ReportHeaderData
    {
        public ReportHeaderData(string jobName, string glassPONumber = null)
        {
            this.JobName = jobName;
            this.GlassPONumber = glassPONumber;
            // Empty rather than null, so an unused slot reads as empty text instead of null.
            this.Slot1Label = "";
            this.Slot1Value = "";
            this.Slot2Label = "";
            this.Slot2Value = "";
            this.Slot3Label = "";
            this.Slot3Value = "";
            this.Slot4Label = "";
            this.Slot4Value = "";
            this.Slot5Label = "";
            this.Slot5Value = "";
            this.Slot6Label = "";
            this.Slot6Value = "";
            this.Slot7Label = "";
            this.Slot7Value = "";
            this.Slot8Label = "";
            this.Slot8Value = "";
        }

        /// <summary>
        /// Properties the constructor does not touch, such as FinalPartsPONumber and VendorName
        /// through Estimator, stay null unless an initializer sets them.
        /// </summary>
        public string JobName { get; init; }
        public string GlassPONumber { get; init; }
        public string FinalPartsPONumber { get; init; }
        public byte[] LogoImageBytes { get; init; }
        /// <summary>
        /// False for both a null and a zero-length array.
        /// </summary>
        public bool HasLogoImage => this.LogoImageBytes != null && this.LogoImageBytes.Length > 0;
        public string Slot1Label { get; init; }
        public string Slot1Value { get; init; }
        public string Slot2Label { get; init; }
        public string Slot2Value { get; init; }
        public string Slot3Label { get; init; }
        public string Slot3Value { get; init; }
        public string Slot4Label { get; init; }
        public string Slot4Value { get; init; }
        public string Slot5Label { get; init; }
        public string Slot5Value { get; init; }
        public string Slot6Label { get; init; }
        public string Slot6Value { get; init; }
        public string Slot7Label { get; init; }
        public string Slot7Value { get; init; }
        public string Slot8Label { get; init; }
        public string Slot8Value { get; init; }
        public string VendorName { get; init; }
        public string Finish { get; init; }
        public string Phone { get; init; }
        public string Email { get; init; }
        public string Company { get; init; }
        public string Estimator { get; init; }
    }
}
