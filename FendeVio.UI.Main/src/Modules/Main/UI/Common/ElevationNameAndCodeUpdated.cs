/*
 * Prism pub-sub event whose payload is an Elevation that may be null.
 */
using Prism.Events;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Common;

public class ElevationNameAndCodeUpdated : PubSubEvent<Elevation?>
{
}
