namespace Talletro.Shared.Models;

/// <summary>
/// A page of the shell, named by the class name of its view model; two pages with the same view
/// model are the same page.
/// </summary>
public class Page(string viewModelName)
{
    public string ViewModelName { get; } = viewModelName;
}
