using FendeVio.Models;

namespace FendeVio.Modules.Main.Services
{
    /// <summary>
    /// UpdateJob stamps every assembly part of the job's framing systems with its assembly's type.
    /// </summary>
    public class JobUpdateService : IJobUpdateService
    {
        public void UpdateJob(Job job)
        {
            EnsureAssemblyPartsHaveAssemblyTypeSet(job);
        }

        private static void EnsureAssemblyPartsHaveAssemblyTypeSet(Job job)
        {
            // A part carries the type of the assembly that holds it, as the editors set it when
            // an assembly is added.
            foreach (var assembly in (job.FramingSystems ?? new()).SelectMany(fs => fs.Assemblies ?? new()))
            {
                foreach (var part in (assembly.AssemblyParts ?? Array.Empty<FendeVio.Models.Assemblies.AssemblyPart>())
                             .Concat(assembly.SpliceParts ?? Array.Empty<FendeVio.Models.Assemblies.AssemblyPart>())
                             .Concat(assembly.EndDamParts ?? Array.Empty<FendeVio.Models.Assemblies.AssemblyPart>()))
                    part.AssemblyType = assembly.Type;
            }
        }
    }
}
