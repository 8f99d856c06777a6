/*
 * Runs view validation and reports whether it passed.
 */
namespace Talletro.Client;

public interface IViewValidator
{
    bool DoValidate();
}
