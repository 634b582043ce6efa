namespace FendeVio.CommonModels
{
    /// <summary>
    /// Source of company data for markup presets.
    /// </summary>
    public enum MarkupContactSource
    {
        /// <summary>
        /// No company data.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// User's own company.
        /// </summary>
        MyCompany = 1,
        
        /// <summary>
        /// Library entry - Architect.
        /// </summary>
        Architect = 2,
        
        /// <summary>
        /// Library entry - Developer.
        /// </summary>
        Developer = 3,
        
        /// <summary>
        /// Library entry - Contractor.
        /// </summary>
        Contractor = 4
    }
}
