/*
 * Contract for selecting an item, passed untyped as object.
 */
namespace Talletro.Client;

public interface IModelAdaptor
{
    void SelectItem(object item);
}
