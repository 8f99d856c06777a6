// Stand-in for VagabondK's extension loading (the MVVM host framework is not served).
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using VagabondK.App;

namespace VagabondK;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Loads the named assembly and registers its [ViewModel] classes as transient and its
    /// [ServiceDescription] classes as singletons. An assembly that cannot be loaded throws.
    /// </summary>
    public static IServiceCollection AddServices(this IServiceCollection services, string extension)
    {
        foreach (var type in Assembly.Load(extension).GetTypes().Where(t => t.IsClass && !t.IsAbstract))
        {
            if (type.IsDefined(typeof(ViewModelAttribute)))
                services.AddTransient(type);
            else if (type.IsDefined(typeof(ServiceDescriptionAttribute)))
                services.AddSingleton(type);
        }
        return services;
    }
}
