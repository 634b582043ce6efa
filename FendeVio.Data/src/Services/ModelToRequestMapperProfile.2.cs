/*
 * AutoMapper profile mapping door and entrance models onto their create-request types, and
 * JsonDiffPatchDotNet patch operations onto the ASP.NET Core JSON Patch operation type.
 */
using AutoMapper;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Services
{
    public class ModelToRequestMapperProfile : Profile
    {
        public ModelToRequestMapperProfile()
        {
            CreateMap<DoorLeaf, CreateDoorLeafRequest>()
            .ForSourceMember(df => df.Id, o => o.Ignore());

            CreateMap<DoorFrame, CreateDoorFrameRequest>()
                .ForSourceMember(df => df.Id, o => o.Ignore());

            // Id and the nested frame and leaf objects are marked as ignored source members, so
            // source-member validation does not expect request fields for them.
            CreateMap<Entrance, CreateEntranceRequest>()
                .ForSourceMember(e => e.Id, o => o.Ignore())
                .ForSourceMember(e => e.DoorFrame, o => o.Ignore())
                .ForSourceMember(e => e.DoorLeaf1, o => o.Ignore())
                .ForSourceMember(e => e.DoorLeaf2, o => o.Ignore());

            CreateMap<JsonDiffPatchDotNet.Formatters.JsonPatch.Operation, Microsoft.AspNetCore.JsonPatch.Operations.Operation>();
        }
    }
}
