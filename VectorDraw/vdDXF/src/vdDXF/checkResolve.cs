namespace vdDXF {
    /// <summary>
    /// Defines the criteria used to check whether objects, or properties of objects,
    /// use resources (blocks, layers, styles, linetypes etc.) that are not defined in the file.
    /// </summary>
	internal enum checkResolve {
        /// <summary>
        /// Checks linetypes that use a text style.
        /// </summary>
        LineTypeWithText = 0,
        /// <summary>
        /// Checks the dimension arrow blocks.
        /// </summary>
        DimArrowBlock = 1,
        /// <summary>
        /// Fixes variety of header variables
        /// </summary>
        HeaderValues = 2,
        /// <summary>
        /// Checks the text style of dimension styles.
        /// </summary>
        DimStyleTextStyle = 3,
        /// <summary>
        /// Checks the blocks of dimensions.
        /// </summary>
        DimensionBlock = 4,
        /// <summary>
        /// Checks inserts of blocks that are not defined in the drawing.
        /// </summary>
        InvInsert = 5,
    }
}
