using System;
using System.Collections.Generic;

namespace FendeVio.Modules.Main.UI.CutList
{
    /// <summary>
    /// Navigation request for opening AddCutView to add cuts to it
    /// </summary>
    public class AddCutNavigationRequest
    {
        /// <summary>
        /// When null, the first of the job's elevations is selected.
        /// </summary>
        public string? PreselectedElevationId { get; set; }
        /// <summary>
        /// Matched case-insensitively against cut parts; defaults to empty, never null.
        /// </summary>
        public IReadOnlyList<string> PreselectedPartNumbers { get; set; } = Array.Empty<string>();
    }
}
