using AutoMapper;
using FendeVio.Entities;
using FendeVio.ViewModels;

namespace FendeVio.Controls
{
    /// <summary>
    /// The maps the configurators use (FendeVio.Core builds the plain IMapper from this profile alone): the door,
    /// door frame and framing system entities to their editing view models and back.
    /// </summary>
    public class ControlsMappingProfile : Profile
    {
        public ControlsMappingProfile()
        {
            CreateMap<Door, DoorViewModel>().ReverseMap();
            CreateMap<DoorFrame, DoorFrameViewModel>().ReverseMap();
            CreateMap<FramingSystem, FramingSystems.FramingSystemViewModel>().ReverseMap();
        }
    }
}
