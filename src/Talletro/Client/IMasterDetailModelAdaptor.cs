/*
 * Extends the item-selecting adaptor with selection of a detail item.
 */
namespace Talletro.Client;

public interface IMasterDetailModelAdaptor : IModelAdaptor
{
    void SelectDetailItem(object item);
}
