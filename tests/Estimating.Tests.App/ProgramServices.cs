using AutoMapper;
using FendeVio.App;
using FendeVio.Data.Services;
using FendeVio.LocalCache;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Mindscape.Raygun4Net;
using Prism.DryIoc;
using Prism.Events;
using Prism.Ioc;

namespace Estimating.Tests.App;

/// <summary>
/// The program's container on the DryIoc stand-in: what Prism registers first (the event aggregator),
/// what App.RegisterTypes registers (the Raygun client, the mapper as ConfigureMapper makes it,
/// AppServices.Register, the local cache as RegisterLocalCacheServices does, over a file in
/// <paramref name="folder"/>). App itself is a WPF Application and does not load without WPF.
/// </summary>
internal static class ProgramServices
{
    public static DryIocContainerExtension Build(string folder)
    {
        var container = new DryIocContainerExtension();
        container.RegisterSingleton<IEventAggregator, EventAggregator>();
        container.RegisterInstance(new RaygunClient("test"));
        container.RegisterInstance(new MapperConfiguration(c => c.AddProfile(new ModelToRequestMapperProfile())).CreateMapper());
        AppServices.Register(container);

        var options = new LocalCacheOptions { DatabasePath = Path.Combine(folder, "LocalCache.db") };
        var factory = new PooledDbContextFactory<LocalCacheDbContext>(
            new DbContextOptionsBuilder<LocalCacheDbContext>().UseSqlite($"Data Source={options.DatabasePath};Pooling=False").Options);
        LocalCacheInitializer.EnsureReady(factory, options);
        container.RegisterInstance(options);
        container.RegisterInstance<IDbContextFactory<LocalCacheDbContext>>(factory);
        container.RegisterSingleton<CacheEvictionService>();
        container.RegisterSingleton<IAuditLogCache, AuditLogCache>();
        container.RegisterSingleton<ILocalBlobCache, EfLocalBlobCache>();
        container.RegisterSingleton<IStoredResourceFileCache, StoredResourceFileCache>();
        container.RegisterSingleton<IThumbnailRequestCoordinator, ThumbnailRequestCoordinator>();
        return container;
    }
}
