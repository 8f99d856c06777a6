/*
 * Gives a view model a nullable DialogResult, allowing true, false or null.
 */
namespace Talletro.Client;

public interface IPopupDialogViewModel
{
    bool? DialogResult
    {
        get;
        set;
    }
}
