using System.Collections.ObjectModel;

namespace Talletro.Shared.Models;

/// <summary>
/// The list a view edits. It owns its records, and once traced it keeps what was added, edited
/// and removed, so that only the changes are saved.
/// </summary>
public class ModelCollection<T> : ObservableCollection<T> where T : IModelBase
{
    private readonly List<T> _RemovedItems = [];
    private bool _TraceDataChanges;

    public ModelCollection() { }

    public ModelCollection(IEnumerable<T> items) : base(items)
    {
        foreach (var item in Items)
            (item as ModelBase)?.SetOwner(this);
    }

    /// <summary>
    /// The records held now become the unchanged starting point.
    /// </summary>
    public void UseTraceDataChanges()
    {
        _TraceDataChanges = true;
        foreach (var item in Items.OfType<ModelBase>())
            item.UseTraceDataChanges();
    }

    /// <summary>
    /// Added and edited records in list order, then the removed ones.
    /// </summary>
    public IEnumerable<T> GetChanges()
        => this.Where(i => (i as ModelBase)?.ModelState is ModelState.Added or ModelState.Modified).Concat(_RemovedItems).ToList();

    protected override void InsertItem(int index, T item)
    {
        base.InsertItem(index, item);
        if (item is ModelBase model)
        {
            model.SetOwner(this);
            if (_TraceDataChanges)
            {
                model.ModelState = ModelState.Added;
                model.UseTraceDataChanges();
            }
        }
    }

    /// <summary>
    /// A removed record that the server has is kept as Deleted; one added since loading is simply
    /// gone.
    /// </summary>
    protected override void RemoveItem(int index)
    {
        var item = this[index];
        base.RemoveItem(index);
        if (item is ModelBase model)
        {
            model.SetOwner(null);
            if (_TraceDataChanges && model.ModelState != ModelState.Added)
            {
                model.ModelState = ModelState.Deleted;
                _RemovedItems.Add(item);
            }
        }
    }
}
