/*
 * MarkupDefaults holds an estimate's default figures: four tax values, four markup rates and two
 * surcharge rates, plus free-text notes, estimator and contractor contact details. It contains no
 * logic and sets no defaults, so each decimal starts at 0 and each string starts null until it is
 * assigned.
 */
namespace FendeVio.Models
{
    public class MarkupDefaults
    {
        public decimal MaterialTax { get; set; }
        public decimal OutsideCostsTax { get; set; }
        public decimal LaborTax { get; set; }
        public decimal SurchargeTax { get; set; }
        /// <summary>
        /// The rates are decimals, so pricing done with them avoids floating-point rounding.
        /// </summary>
        public decimal MetalAndMiscMarkupRate { get; set; }
        public decimal GlassMarkupRate { get; set; }   
        public decimal OutsideCostsMarkupRate { get; set; }
        public decimal LaborMarkupRate { get; set; }
        public decimal MetalSurchargeRate { get; set; }
        public decimal GlassSurchargeRate { get; set; }
        public string Notes { get; set; }
        public string Exclusions { get; set; }
        public string SectionsBid { get; set; }
        public string CompanyName { get; set; }
        public string EstimatorName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string Phone { get; set; }
        public string EstimatorEmail { get; set; }
        /// <summary>
        /// The contractor fields mirror the estimator contact fields above.
        /// </summary>
        public string ContractorCompanyName { get; set; }
        public string ContractorName { get; set; }
        public string ContractorAddress1 { get; set; }
        public string ContractorAddress2 { get; set; }
        public string ContractorCity { get; set; }
        public string ContractorPhone { get; set; }
        public string ContractorEmail { get; set; }
    }
}
