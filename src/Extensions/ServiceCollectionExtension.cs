/*
 * Registers three parallel groups of scoped services, default, "other" and "op", each pairing a
 * unit of work with a plain repository and an open generic repository. The open generic mappings
 * let a closed type such as IRepository<User, int> resolve without a registration per entity.
 * Being scoped, each service gets one instance per DI scope.
 */
using ELROLIN.EntityFrameworkCore.Repositories;
using ELROLIN.EntityFrameworkCore.UnitOfWorks;
using Microsoft.Extensions.DependencyInjection;

namespace ELROLIN.EntityFrameworkCore.Extensions
{
    public static class ServiceCollectionExtension
    {
        public static void AddEFCoreRespository(
            this IServiceCollection services)
        {
            // 添加默认的UnitOfWork
            services.AddScoped<IEfCoreUnitOfWork, EfCoreUnitOfWork>();
            // 默认的Repository
            services.AddScoped<IRepository, Repository>();
            // 通用Repository
            services.AddScoped(typeof(IRepository<,>), typeof(Repository<,>));


            // 添加非默认的UnitOfWork
            services.AddScoped<IEfCoreOtherUnitOfWork, EfCoreOtherUnitOfWork>();
            // 添加非默认的Repository
            services.AddScoped<IOtherRepository, OtherRepository>();
            // with generic support
            services.AddScoped(typeof(IOtherRepository<,>),
              typeof(OtherRepository<,>));



            // 添加操作的UnitOfWork
            services.AddScoped<IEfCoreOpUnitOfWork, EfCoreOpUnitOfWork>();
            // 添加操作的Repository
            services.AddScoped<IOpRepository, OpRepository>();
            // with generic support
            services.AddScoped(typeof(IOpRepository<,>),
              typeof(OpRepository<,>));
        }
    }
}
