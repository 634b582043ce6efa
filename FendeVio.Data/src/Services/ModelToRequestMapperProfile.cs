/*
 * Sets up AutoMapper maps that turn door leaf, door frame and entrance models into create
 * requests, and turn JSON patch operations from the diff library into the ASP.NET Core type; a
 * profile takes effect once added to a mapper configuration.
 */
using AutoMapper;
using JsonDiffPatchDotNet.Formatters.JsonPatch;
using Microsoft.AspNetCore.JsonPatch.Operations;
using FendeVio.Api.Models;
using FendeVio.Models;

namespace FendeVio.Data.Services;

public class ModelToRequestMapperProfile : Profile
{
	public ModelToRequestMapperProfile()
	{
		// Id is excluded from configuration validation of source members, so no error is reported
		// for it.
		CreateMap<DoorLeaf, CreateDoorLeafRequest>()
			.ForSourceMember(static df => df.Id, static o => o.DoNotValidate());

		CreateMap<DoorFrame, CreateDoorFrameRequest>()
			.ForSourceMember(static df => df.Id, static o => o.DoNotValidate());

		CreateMap<Entrance, CreateEntranceRequest>()
			.ForSourceMember(static e => e.Id, static o => o.DoNotValidate())
			.ForSourceMember(static e => e.DoorFrame, static o => o.DoNotValidate())
			.ForSourceMember(static e => e.DoorLeaf1, static o => o.DoNotValidate())
			.ForSourceMember(static e => e.DoorLeaf2, static o => o.DoNotValidate());

		// Properties are matched by name, so a diff operation can be passed on as an ASP.NET Core
		// patch operation.
		CreateMap<JsonDiffPatchDotNet.Formatters.JsonPatch.Operation, Microsoft.AspNetCore.JsonPatch.Operations.Operation>();
	}
}
