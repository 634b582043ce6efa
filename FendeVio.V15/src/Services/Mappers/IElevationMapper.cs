/*
 * Maps between ElevationModel and Elevation in both directions; only the model-to-Elevation
 * direction can skip nested models.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;

namespace FendeVio.Services.Mappers
{
    [Guid("7B226753-F36C-4DA3-8986-C80EE5E7432D")]
    [ComVisible(true)]
    public interface IElevationMapper
    {
        Elevation MapModelToViewModel(ElevationModel model, bool ignoreNestedModels = false);
        ElevationModel MapViewModelToModel(Elevation model);
    }
}
