/*
 * Gives a view model a settable, untyped Parameter object.
 */
namespace Talletro.Client;

public interface IParameterizedViewModel
{
    object Parameter
    {
        get;
        set;
    }
}
