using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace FendeVio.Entities
{
    /// <summary>
    /// Contains user/company-wide settings.
    /// </summary>
    [Guid("7AFFCDAF-315E-40E6-ACEB-88459F50C4C0")]
    public class UserDefaults
    {
        /// <summary>
        /// User- and company-wide rates. Their scale, fraction or percent, is not shown here.
        /// </summary>
        public float AddToArch { get; set; }
        public float MetalSurchargeRate { get; set; }
        public float GlassSurchargeRate { get; set; }
        public float MetalMarkupRate { get; set; }
        public float GlassMarkupRate { get; set; }
        public float LaborMarkupRate { get; set; }
        public float OtherCostsMarkupRate { get; set; }

        public float MetalTaxRate { get; set; }
        public float GlassTaxRate { get; set; }
        public float LaborTaxRate { get; set; }
        public float OtherCostsTaxRate { get; set; }
        
        public bool ShowFeet { get; set; }
        public bool OpenLastJob { get; set; }
        /// <summary>
        /// The meaning of the values is not shown here.
        /// </summary>
        public short RoundLastPanel { get; set; }

        public string CompanyNotes { get; set; }
        public string CompanyExclusions { get; set; }
        
        /// <summary>
        /// The user for whom the defaults were saved.
        /// </summary>
        public int UserId { get; set; }
        public DateTime EditDate { get; set; }

        public float SurchargeTaxRate { get; set; }
        public bool ProratePackagePrices { get; set; }

        public string FinalPartsReportTitle { get; set; }
        public string FinalGlassReportTitle { get; set; }

        #region Obsolete properties
        // Obsolete properties are there for backwards compatibility. They either were renamed or removed between v14 and v15.
        /// <summary>
        /// Does not exist as of v15
        /// </summary>
        [Obsolete] [JsonIgnore]
        public float AddToStock { get { return 0; } }
        /// <summary>
        /// Removed in v15 
        /// </summary>
        [Obsolete] [JsonIgnore]
        public bool OneElevPerSheet { get { return true; } }
        /// <summary>
        /// Removed in v15 
        /// </summary>
        [Obsolete] [JsonIgnore]        
        public bool MaxElevPerSheet { get { return false; } }
        /// <summary>
        /// Removed in v15 
        /// </summary>
        [Obsolete] [JsonIgnore]        
        public bool OneDetailPerSheet { get { return false; } }
        /// <summary>
        /// Removed in v15 
        /// </summary>
        [Obsolete] [JsonIgnore]        
        public bool MaxDetailPerSheet { get { return true; } }
        /// <summary>
        /// Removed in v15 
        /// </summary>
        [Obsolete] [JsonIgnore]        
        public bool Landscape { get { return true; } }
        /// <summary>
        /// Removed in v15 - was never implemented in VB6
        /// </summary>
        [Obsolete] [JsonIgnore]        
        public bool StockLengthCalc { get { return false; } }
        /// <summary>
        /// Removed in v15 
        /// </summary>
        [Obsolete] [JsonIgnore]
        public bool UseMetric { get { return false; } }
        [Obsolete] [JsonIgnore]
        public float DoorTaxRate { get { return 0; } }
        [Obsolete] [JsonIgnore]
        public float DoorMarkupRate { get { return 0; } }
        /// <summary>
        /// Unlike the other obsolete members, these still keep their values, but they are left out
        /// of JSON.
        /// </summary>
        [Obsolete] [JsonIgnore]
        public float MiscPartsMarkupRate { get; set; }
        [Obsolete] [JsonIgnore]
        public float MiscPartsTaxRate { get; set; }
        #endregion

        /// <summary>
        /// Allowance for a saw cut; defaults to 1/8"
        /// </summary>
        public float SawCutAllowance { get; set; } = 0.125f;

        /// <summary>
        /// A default of -4 applies to any new instance, and the meaning of the value is not shown
        /// here.
        /// </summary>
        public short ImperialAccuracy { get; set; } = -4;
        public bool Dwg { get; set; } = true;   
    }
}
