/*
 * Builds one AutoMapper mapper from ServiceMapperProfile on first access to Mapper, then returns
 * that same instance.
 */
using System;
using AutoMapper;

namespace WE.Services.Mapper
{
    public static class ServiceMapper
    {
        private static readonly Lazy<IMapper> Lazy = new(() =>
            new MapperConfiguration(cfg =>
            {
                // Properties with internal getters take part in mapping as well as public ones.
                cfg.ShouldMapProperty = p => p.GetMethod.IsPublic || p.GetMethod.IsAssembly;
                cfg.AddProfile<ServiceMapperProfile>();
            }).CreateMapper());

        public static IMapper Mapper => Lazy.Value;
    }
}
