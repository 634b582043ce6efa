/*
 * Converts between JobModel and Job with AutoMapper, then fills in what the maps leave out: each
 * elevation's link back to its job and the elevation count on the model.
 */
using System;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services.Mappers
{
    [ComVisible(true)]
    [Guid("3D27AD60-EA17-4780-84EE-66A0F3F7BEF5")]
    [ClassInterface(ClassInterfaceType.None)]
    public class JobMapper : IJobMapper
    {
        private readonly AutoMapper.IMapper _complexMapper;
        private readonly AutoMapper.IMapper _simpleMapper;

        public JobMapper(AutoMapper.IMapper complexMapper, AutoMapper.IMapper simpleMapper)
        {
            _complexMapper = complexMapper;
            _simpleMapper = simpleMapper;
        }

        public Job MapToViewModel(JobModel model)
        {
            var job = _complexMapper.Map<Job>(model);

            // Each mapped elevation gets a reference to its parent job, because the profile does
            // not map that member.
            foreach (var elevation in job.Elevations)
            {
                elevation.Job = job;
            }
            return job;
        }

        public JobModel MapToModel(Job job, bool ignoreNestedModels = false)
		{
			// The count set after mapping needs Elevations, so a job without it is rejected even
			// when ignoreNestedModels would skip nested data.
			if (job.Elevations == null)
			{
				throw new ArgumentException("The job must be a fully loaded job with the Elevations property set.");
			}

			// Either mapper leaves ElevationCount unset, so it is always filled in on the next
			// line.
			JobModel jobModel = ignoreNestedModels ? _simpleMapper.Map<JobModel>(job) : _complexMapper.Map<JobModel>(job);
			jobModel.ElevationCount = job.Elevations.Count;
			return jobModel;
		}
	}
}
