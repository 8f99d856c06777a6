// Stand-in for VagabondK.App (the host that runs the WPF views is not served): the contracts that
// the client's view models and shell call, with no UI behind them.
using Microsoft.Extensions.DependencyInjection;

namespace VagabondK.App;

public enum MessageBoxResult { None, OK, Cancel, Yes, No }

public enum MessageBoxButton { OK, OKCancel, YesNoCancel, YesNo }

public enum MessageImage { None, Error, Question, Warning, Information }

/// <summary>
/// The view shows the box and answers with the button pressed.
/// </summary>
public interface IMessageBox
{
    Task<MessageBoxResult> Show(string messageBoxText, string caption, MessageBoxButton button, MessageImage image);
}

public interface IDialog { }

/// <summary>
/// Moves the keyboard focus to the named view element.
/// </summary>
public interface IFocusHandler
{
    void Focus(string name);
}

/// <summary>
/// Called by the host once the view of a view model has loaded.
/// </summary>
public interface INotifyLoaded
{
    void OnLoaded();
}

/// <summary>
/// An open page: its data and the view model created for it.
/// </summary>
public class PageContext<TPage>(TPage page, object viewModel)
{
    public TPage Page { get; } = page;
    public object ViewModel { get; } = viewModel;
}

/// <summary>
/// The application shell; it keeps the service collection that the app fills in its constructor.
/// </summary>
public abstract class Shell(IServiceCollection services)
{
    protected IServiceCollection Services { get; } = services;
}

public abstract class Shell<TPage>(IServiceCollection services) : Shell(services)
{
    public abstract Task<PageContext<TPage>?> OpenPage(TPage page);
}
