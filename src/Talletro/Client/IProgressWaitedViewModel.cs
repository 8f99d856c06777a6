/*
 * Gives a view model a settable and readable ProgressWait instance.
 */
namespace Talletro.Client;

public interface IProgressWaitedViewModel
{
    ProgressWait ProgressWait
    {
        set;
        get;
    }
}
