/*
 * Configures AutoMapper to copy a Job into a JobModel. The ignored members, which are the
 * elevation count and the related collections, are skipped. They keep whatever value JobModel
 * itself gives them.
 */
using AutoMapper;
using FendeVio.Entities;

namespace FendeVio.Services.Mappers
{
    public class NoNavigationPropertiesProfile : Profile
    {
        public NoNavigationPropertiesProfile()
        {
            CreateMap<Job, JobModel>()
                .ForMember(e => e.ElevationCount, c => c.Ignore())
                .ForMember(e => e.Elevations, c => c.Ignore())
                .ForMember(e => e.ManuallyAddedLites, c => c.Ignore())
                .ForMember(e => e.LaborFrameTypes, c => c.Ignore())
                .ForMember(e => e.LaborFrameTypesGlazingTime, c => c.Ignore())
                .ForMember(e => e.ModifiedMiscParts, c => c.Ignore())
                .ForMember(e => e.ModifiedCutListItems, c => c.Ignore())
                .ForMember(e => e.Finishes, c => c.Ignore())
                ;
        }
    }
}
