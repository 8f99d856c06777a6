using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Talletro.Client;
using Talletro.Shared;
using Talletro.Shared.Models;
using VagabondK.App;
using Page = Talletro.Shared.Models.Page;

namespace Talletro.Example;

/// <summary>
/// The app's shell with a console in the place of the views: it opens a page by creating its view
/// model from the registered services.
/// </summary>
public class ExampleShell : BasicShell
{
    private readonly List<PageContext<Page>> _OpenPages = [];
    private IServiceProvider? _ServiceProvider;

    /// <summary>
    /// The console that answers for the views.
    /// </summary>
    public ConsoleView View { get; } = new();

    /// <summary>
    /// The "biz" server's address is the setting BizServerUrl, from appsettings.json or the
    /// environment.
    /// </summary>
    protected override AppInfo OnCreateAppInfo()
    {
        var configuration = new ConfigurationBuilder().AddJsonFile("appsettings.json").AddEnvironmentVariables().Build();
        return new AppInfo("Talletro.Example", "Talletro Example", [new ServerInfo("biz", configuration["BizServerUrl"]!)]);
    }

    protected override void OnInitializeClientService(IServiceCollection services)
    {
        services.AddSingleton<IGraphQLClientFactory>(new GraphQLClientFactory(AppInfo));
        services.AddSingleton<IMessageBox>(View);
        services.AddSingleton<IDialog>(View);
        services.AddSingleton<IFocusHandler>(View);
        services.AddSingleton<IViewValidator>(View);
    }

    protected override string[] OnLoadExtensions() => ["Talletro.Client"];

    /// <summary>
    /// A page already open is shown again unless a duplicate is asked for; a page whose view model
    /// is not registered gives null.
    /// </summary>
    public override Task<PageContext<Page>?> OpenPage(Page pageData, bool isDuplacate = false)
    {
        var context = _OpenPages.FirstOrDefault(p => p.Page.ViewModelName == pageData.ViewModelName);
        if (context is null || isDuplacate)
        {
            _ServiceProvider ??= Services.BuildServiceProvider();
            var viewModelType = Services.Select(s => s.ServiceType).FirstOrDefault(t => t.Name == pageData.ViewModelName);
            if (viewModelType is null)
                return Task.FromResult<PageContext<Page>?>(null);

            context = new PageContext<Page>(pageData, _ServiceProvider.GetRequiredService(viewModelType));
            View.ViewModel = context.ViewModel;
            (context.ViewModel as INotifyLoaded)?.OnLoaded();
            _OpenPages.Add(context);
        }
        return Task.FromResult<PageContext<Page>?>(context);
    }
}
