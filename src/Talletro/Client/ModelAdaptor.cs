/*
 * Wraps a ModelCollection as a selection and current-item controller for a bound UI, with add and
 * remove commands whose steps can be replaced by delegates or by overrides. SelectedItems and
 * CurrentItem accept only items whose GetOwner() returns the current ItemsSource: the collection
 * drops other items, and the CurrentItem setter turns them into default. Changing ItemsSource
 * clears the selection and, when needed, CurrentItem. The commands re-query CanExecute whenever
 * the source, the current item or the selection changes. Validate checks the selected items with
 * data annotations.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Text.Json.Serialization;
using System.Windows.Input;
using Talletro.Shared.Models;

namespace Talletro.Client;

public class ModelAdaptor<TModel> : INotifyPropertyChanged, IValidatableObject, IModelAdaptor
    where TModel : IModelBase
{
    public ModelAdaptor()
    {
        // SelectedItems must exist before the subscription below, because the SelectedItemsChanged
        // accessors cast it to ObservableCollection.
        SelectedItems = new SelectedItemsCollection(this);
        SelectedItemsChanged += OnSelectedItemsChanged;

        // Both add commands share one can-execute check, so they are enabled and disabled
        // together.
        AddCommand = new InstantCommand(AddInternal, CanAddInternal);
        AddItemsCommand = new InstantCommand(AddItemsInternal, CanAddInternal);
        RemoveCommand = new InstantCommand(RemoveInternal, CanRemoveInternal);
    }

    private ModelCollection<TModel> _ItemsSource;
    private TModel? _CurrentItem;
    private string? _CurrentFieldName;

    public event EventHandler<CurrentItemChangingEventArgs<TModel>>? CurrentItemChanging;
    public event EventHandler<CurrentItemChangedEventArgs<TModel>>? CurrentItemChanged;
    public event EventHandler? CurrentFieldNameChanging;
    public event EventHandler? CurrentFieldNameChanged;
    public event PropertyChangedEventHandler? PropertyChanged;

    public ModelCollection<TModel>? ItemsSource
    {
        get => _ItemsSource;
        set
        {
            // This is a reference comparison, so assigning the same collection instance again
            // keeps the selection and raises nothing.
            if (!ReferenceEquals(_ItemsSource, value))
            {
                _ItemsSource = value;
                SelectedItems.Clear();

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ItemsSource)));
                ((IInstantCommand)AddCommand).RaiseCanExecuteChanged();
                ((IInstantCommand)AddItemsCommand).RaiseCanExecuteChanged();
                ((IInstantCommand)RemoveCommand).RaiseCanExecuteChanged();

                // An empty or null source also resets CurrentItem, and so does a source that does
                // not hold it, so CurrentItem never belongs to the previous list.
                if (_ItemsSource?.Count is not > 0 || _CurrentItem?.GetOwner() != _ItemsSource)
                {
                    // This goes through the CurrentItem setter, so a CurrentItemChanging handler
                    // that cancels keeps the old item.
                    CurrentItem = default;
                    // Clears a second time, after CurrentItemChanged handlers have run, so none of
                    // their selection changes survive the source swap.
                    SelectedItems.Clear();
                }
            }
        }
    }

    [JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    [NotMapped]
    public ICollection<TModel> SelectedItems { get; }

    public event NotifyCollectionChangedEventHandler? SelectedItemsChanged
    {
        // The cast always succeeds because the constructor sets SelectedItems to a
        // SelectedItemsCollection.
        add => ((System.Collections.ObjectModel.ObservableCollection<TModel>)SelectedItems).CollectionChanged += value;
        remove => ((System.Collections.ObjectModel.ObservableCollection<TModel>)SelectedItems).CollectionChanged -= value;
    }

    [JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    [NotMapped]
    public TModel? CurrentItem
    {
        get => _CurrentItem;
        set
        {
            TModel? newValue = value;

            if (!Equals(_CurrentItem, newValue))
            {
                // A value owned by another collection is coerced to default. If CurrentItem is
                // already null, the events still fire, with both OldValue and NewValue null,
                // because the equality test above used the uncoerced value.
                if (newValue?.GetOwner() != ItemsSource)
                {
                    newValue = default;
                }

                CurrentItemChangingEventArgs<TModel> e = new()
                {
                    OldValue = _CurrentItem,
                    NewValue = newValue
                };

                // Handlers see the coerced NewValue and can set Cancel to keep the current item.
                // In that case neither the Changed nor the PropertyChanged event is raised.
                CurrentItemChanging?.Invoke(this, e);

                if (!e.Cancel)
                {
                    var oldValue = _CurrentItem;
                    _CurrentItem = newValue;

                    CurrentItemChanged?.Invoke(this, new CurrentItemChangedEventArgs<TModel>
                    {
                        OldValue = oldValue,
                        NewValue = _CurrentItem
                    });

                    // CanRemove reads CurrentItem, so RemoveCommand has to re-query after every
                    // change.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentItem)));
                    ((IInstantCommand)RemoveCommand).RaiseCanExecuteChanged();
                }
            }
        }
    }

    [JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    [NotMapped]
    public string? CurrentFieldName
    {
        get => _CurrentFieldName;
        set
        {
            // Null is ignored, so once a name is set it can't be cleared. A name is accepted only
            // if Type.GetProperty finds a public property with exactly that case-sensitive name on
            // TModel; for example, "Name" passes only if TModel declares Name.
            if (value is not null
                && !string.Equals(_CurrentFieldName, value)
                && typeof(TModel).GetProperty(value) is not null)
            {
                // The changing event fires before the assignment, so its handlers still read the
                // old name.
                CurrentFieldNameChanging?.Invoke(this, EventArgs.Empty);
                _CurrentFieldName = value;
                CurrentFieldNameChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentFieldName)));
            }
        }
    }

    [JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    [NotMapped]
    public Func<TModel?>? OnNewItemDelegate { get; set; }

    [JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    [NotMapped]
    public Action<TModel>? OnAddedDelegate { get; set; }

    [JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    [NotMapped]
    public Action? OnRemoveDelegate { get; set; }

    [JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    [NotMapped]
    public Func<IEnumerable<TModel>>? OnNewItemsDelegate { get; set; }

    [JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    [NotMapped]
    public Func<bool>? CanAddDelegate { get; set; }

    [JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    [NotMapped]
    public Func<bool>? CanRemoveDelegate { get; set; }

    [DisplayName("추가"), JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    [NotMapped]
    public ICommand AddCommand { get; }

    [DisplayName("삭제"), JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    [NotMapped]
    public ICommand RemoveCommand { get; }

    [DisplayName("추가"), JsonIgnore]
    [Newtonsoft.Json.JsonIgnore]
    [NotMapped]
    public ICommand AddItemsCommand { get; }

    /// <summary>
    /// Makes the item the only selection and the current item. Objects of another type, or owned by
    /// another collection, are ignored without error.
    /// </summary>
    public void SelectItem(object? item)
    {
        if (item is TModel model && _ItemsSource == model.GetOwner())
        {
            SelectedItems.Clear();
            SelectedItems.Add(model);
            CurrentItem = model;
        }
    }

    /// <summary>
    /// Yields the failures of each selected item in turn. With this overload of TryValidateObject,
    /// property-level checks are limited to Required attributes.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (SelectedItems is not null)
        {
            foreach (TModel item in SelectedItems)
            {
                List<ValidationResult> results = new();
                if (!Validator.TryValidateObject(item, new ValidationContext(item), results))
                {
                    foreach (var result in results)
                    {
                        yield return result;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Activator.CreateInstance needs a public parameterless constructor on TModel. Returning
    /// default when there is no source makes AddInternal do nothing.
    /// </summary>
    protected virtual TModel? OnNewItem() => ItemsSource is not null
        ? Activator.CreateInstance<TModel>()
        : default;

    /// <summary>
    /// Yields one new instance when a source is set, and nothing otherwise.
    /// </summary>
    protected virtual IEnumerable<TModel> OnNewItems()
    {
        if (ItemsSource is not null)
        {
            yield return Activator.CreateInstance<TModel>();
        }
    }

    protected virtual void OnAdded(TModel added) { }

    protected virtual bool CanAdd() => ItemsSource is not null;

    /// <summary>
    /// With a selection, every selected item is removed; without one, CurrentItem is removed. The
    /// loop runs over an array copy, so SelectedItems changing during removal can't break it.
    /// </summary>
    protected virtual void OnRemove()
    {
        if (ItemsSource is not null)
        {
            TModel[] selected = SelectedItems.ToArray();

            if (selected.Length > 0)
            {
                foreach (TModel item in selected)
                {
                    ItemsSource.Remove(item);
                }
            }
            else if (CurrentItem is not null)
            {
                ItemsSource.Remove(CurrentItem);
            }
        }
    }

    /// <summary>
    /// The parentheses make a non-null CurrentItem enough on its own, even when ItemsSource is
    /// null.
    /// </summary>
    protected virtual bool CanRemove() => (ItemsSource is not null && SelectedItems?.Count > 0)
        || CurrentItem is not null;

    private void OnSelectedItemsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        ((IInstantCommand)RemoveCommand).RaiseCanExecuteChanged();
    }

    /// <summary>
    /// A delegate replaces the override; the two are never combined.
    /// </summary>
    private bool CanAddInternal() => CanAddDelegate is not null ? CanAddDelegate.Invoke() : CanAdd();

    /// <summary>
    /// The item is added to ItemsSource before it is selected, because SelectedItems and
    /// CurrentItem reject items whose owner isn't ItemsSource.
    /// </summary>
    private void AddInternal()
    {
        TModel? newItem = default;

        if (OnNewItemDelegate is not null)
        {
            newItem = OnNewItemDelegate.Invoke();
        }
        else
        {
            newItem = OnNewItem();
        }

        if (newItem is not null)
        {
            // ItemsSource must be set here: a null result from the factory skips this block, but a
            // delegate factory is called without any check on the source.
            ItemsSource!.Add(newItem);
            SelectedItems.Clear();
            SelectedItems.Add(newItem);
            CurrentItem = newItem;

            if (OnAddedDelegate is not null)
            {
                OnAddedDelegate.Invoke(newItem);
            }
            else
            {
                OnAdded(newItem);
            }
        }
    }

    /// <summary>
    /// Example: a factory yielding A, B and C adds all three to the source and fills the selection
    /// with those it accepts. C becomes CurrentItem, and the added callback runs once, for C only.
    /// </summary>
    private void AddItemsInternal()
    {
        IEnumerable<TModel>? newItems = Enumerable.Empty<TModel>();

        if (OnNewItemsDelegate is not null)
        {
            newItems = OnNewItemsDelegate.Invoke();
        }
        else
        {
            newItems = OnNewItems();
        }

        // A null or empty result leaves both the selection and CurrentItem untouched.
        if (newItems is not null && newItems.Any())
        {
            SelectedItems.Clear();

            foreach (TModel item in newItems)
            {
                ItemsSource?.Add(item);
                SelectedItems.Add(item);
            }

            TModel addedItem = SelectedItems.Last();
            CurrentItem = addedItem;

            if (OnAddedDelegate is not null)
            {
                OnAddedDelegate.Invoke(addedItem);
            }
            else
            {
                OnAdded(addedItem);
            }
        }
    }

    /// <summary>
    /// The delegate replaces OnRemove entirely, so it must remove items itself.
    /// </summary>
    private void RemoveInternal()
    {
        if (OnRemoveDelegate is not null)
        {
            OnRemoveDelegate.Invoke();
        }
        else
        {
            OnRemove();
        }
    }

    private bool CanRemoveInternal() => CanRemoveDelegate is not null ? CanRemoveDelegate.Invoke() : CanRemove();

    /// <summary>
    /// Add and Insert reach InsertItem, and the indexer setter reaches SetItem. Each drops, without
    /// error, any item whose owner isn't the adaptor's current ItemsSource, reading the source at
    /// the moment of insertion.
    /// </summary>
    private class SelectedItemsCollection : System.Collections.ObjectModel.ObservableCollection<TModel>
    {
        private ModelAdaptor<TModel> _ModelAdaptor;

        public SelectedItemsCollection(ModelAdaptor<TModel> modelAdaptor)
            : base()
        {
            _ModelAdaptor = modelAdaptor;
        }

        protected override void InsertItem(int index, TModel item)
        {
            if (item.GetOwner() == _ModelAdaptor.ItemsSource)
            {
                base.InsertItem(index, item);
            }
        }

        protected override void SetItem(int index, TModel item)
        {
            if (item.GetOwner() == _ModelAdaptor.ItemsSource)
            {
                base.SetItem(index, item);
            }
        }
    }
}

/// <summary>
/// The CurrentItem setter reads Cancel after raising the event; true keeps OldValue as the current
/// item.
/// </summary>
public class CurrentItemChangingEventArgs<TModel> : EventArgs where TModel : IModelBase
{
    public TModel? OldValue { get; set; }
    public TModel? NewValue { get; set; }
    public bool Cancel { get; set; }
}

/// <summary>
/// OldValue and NewValue hold the values actually swapped, after coercion and after no handler
/// cancelled the change.
/// </summary>
public class CurrentItemChangedEventArgs<TModel> : EventArgs where TModel : IModelBase
{
    public TModel? OldValue { get; set; }
    public TModel? NewValue { get; set; }
}
