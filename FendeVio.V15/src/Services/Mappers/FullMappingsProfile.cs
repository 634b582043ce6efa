/*
 * Registers AutoMapper maps in both directions for jobs and elevations. Destination members that
 * the source does not supply, or that are filled in elsewhere after mapping, are marked as
 * ignored.
 */
using AutoMapper;
using FendeVio.Entities;

namespace FendeVio.Services.Mappers
{
    public class FullMappingsProfile : Profile
    {
        public FullMappingsProfile()
        {
            CreateMap<JobModel, Job>();
            // ElevationCount is ignored here because JobMapper.MapToModel sets it from the
            // Elevations count after mapping.
            CreateMap<Job, JobModel>()
                    .ForMember(e => e.ElevationCount, c => c.Ignore());
            CreateMap<Elevation, ElevationModel>();
            // Job is left unset by this map, and JobMapper.MapToViewModel links each elevation
            // back to its job after the full map. The other ignored members are never copied from
            // the model.
            CreateMap<ElevationModel, Elevation>()
                    .ForMember(e => e.Job, c => c.Ignore())
                    .ForMember(e => e.IsDirty, c => c.Ignore())
                    .ForMember(e => e.GeneratedCutList, c => c.Ignore())
                    .ForMember(e => e.GeneratedMiscParts, c => c.Ignore())
                    .ForMember(e => e.GeneratedLites, c => c.Ignore())
                    .ForMember(e => e.AssemblyCuts, c => c.Ignore())
                    .ForMember(e => e.JobCuts, c => c.Ignore())
                    .ForMember(e => e.Metadata, c => c.Ignore());
        }
	}
}
