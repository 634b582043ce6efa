namespace FendeVio.CommonModels
{
    /// <summary>
    /// Category for markup adjustments.
    /// </summary>
    public enum MarkupAdjustmentCategory
    {
        /// <summary>
        /// Metal category.
        /// </summary>
        Metal = 0,
        
        /// <summary>
        /// Glass category.
        /// </summary>
        Glass = 1,
        
        /// <summary>
        /// Labor category.
        /// </summary>
        Labor = 2
    }
}
