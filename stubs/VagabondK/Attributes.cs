// Stand-in for VagabondK's registration attributes (the MVVM host framework is not served).
namespace VagabondK
{
    /// <summary>
    /// Marks a class that AddServices registers as a shared service.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceDescriptionAttribute : Attribute { }
}

namespace VagabondK.App
{
    /// <summary>
    /// Marks a view model that AddServices registers, one new instance per page.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ViewModelAttribute : Attribute { }
}
