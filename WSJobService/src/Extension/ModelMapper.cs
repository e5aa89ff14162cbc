/*
 * Converts TTTask objects to WSTask with AutoMapper's static mapper, which the static constructor
 * configures before the extension method first runs.
 */
using AutoMapper;
using System.Linq.Expressions;
using WSJobService.Model;

namespace WSJobService.Extension
{
    internal static class ModelMapper
    {
        static ModelMapper()
        {
            // The TaskItemSet source member is exempt from configuration validation.
            Mapper.Initialize(cfg => cfg.CreateMap<TTTask, WSTask>()
                .ForSourceMember((TTTask x) => x.TaskItemSet, (opt) => opt.DoNotValidate()));
        }

        public static WSTask ToWSTask(this TTTask src)
        {
            return Mapper.Map<TTTask, WSTask>(src);
        }
    }
}
