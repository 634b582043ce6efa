/*
 * Carries the elevations offered for selection; ElevationsSelectionViewModel reads it from
 * navigation parameters under "request".
 */
using System.Collections.Generic;

namespace FendeVio.Modules.Main.UI.Elevations;

public class ElevationsSelectionViewNavigationRequest
{
    public ElevationsSelectionViewNavigationRequest(List<Models.Elevation> elevationsToSelect)
    {
        ElevationsToSelect = elevationsToSelect;
    }

    public List<Models.Elevation> ElevationsToSelect { get; set; }
}
