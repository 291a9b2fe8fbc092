/*
 * Registers an AutoMapper profile that maps AgentSettings to HttpClientSettings, filling the
 * destination Address from the source HostAddress.
 */
using AutoMapper;
using CalleNix.Domain.Models.Settings;

namespace CalleNix.Domain.Models.Mapper
{
    public class MapperProfile : Profile
    {
        public MapperProfile()
        {
            CreateMap<AgentSettings, HttpClientSettings>()
                .ForMember(dest => dest.Address, opt => opt.MapFrom(src => src.HostAddress));
        }
    }
}
