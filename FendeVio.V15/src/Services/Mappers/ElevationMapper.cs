/*
 * Converts between ElevationModel and Elevation using two injected AutoMapper instances, one for
 * the full mapping and one for a lighter mapping. The caller can choose the light path only when
 * mapping a model to a view model. The reverse direction always uses the full mapper.
 */
using System;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services.Mappers
{
	[ComVisible(true)]
	[Guid("7CED549C-0021-4577-8D32-2CFB3ADD95F7")]
	[ClassInterface(ClassInterfaceType.None)]
	public class ElevationMapper : IElevationMapper
    {
        private readonly AutoMapper.IMapper _complexMapper;
        private readonly AutoMapper.IMapper _simpleMapper;

        public ElevationMapper(AutoMapper.IMapper complexMapper, AutoMapper.IMapper simpleMapper)
        {
            _complexMapper = complexMapper;
            _simpleMapper = simpleMapper;
        }

        public Elevation MapModelToViewModel(ElevationModel model, bool ignoreNestedModels = false)
        {

            // When ignoreNestedModels is set, the simple mapper's configuration decides what is
            // skipped. Nothing in this method clears nested data itself.
            if (ignoreNestedModels)
            {
                var elevation = _simpleMapper.Map<Elevation>(model);
                return elevation;
            }

            var completeElevation = _complexMapper.Map<Elevation>(model);
            return completeElevation;
        }

        public ElevationModel MapViewModelToModel(Elevation elevation)
		{
			var elevationModel = _complexMapper.Map<ElevationModel>(elevation);
			return elevationModel;
		}
	}
}
