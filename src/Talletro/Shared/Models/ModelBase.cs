using System.ComponentModel;
using HotChocolate;
using VagabondK;

namespace Talletro.Shared.Models;

/// <summary>
/// A record that knows the collection holding it, so a view can refuse records of another list.
/// </summary>
public interface IModelBase
{
    object? GetOwner();
}

/// <summary>
/// What a traced record has gone through since it was loaded; Unchanged records are not saved.
/// </summary>
public enum ModelState
{
    Unchanged,
    Added,
    Modified,
    Deleted,
}

/// <summary>
/// Base of every record sent to and read from the server. Its bookkeeping is neither serialized
/// nor part of the GraphQL type, since the server rejects fields its input type lacks.
/// </summary>
public abstract class ModelBase : NotifyPropertyChangeObject, IModelBase
{
    private bool _TraceDataChanges;
    private object? _Owner;

    protected ModelBase()
    {
        PropertyChanged += OnDataChanged;
    }

    [GraphQLIgnore, Newtonsoft.Json.JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
    public ModelState ModelState { get => Get(ModelState.Unchanged); internal set => Set(value); }

    [GraphQLIgnore]
    public object? GetOwner() => _Owner;

    internal void SetOwner(object? owner) => _Owner = owner;

    /// <summary>
    /// Called once the record is filled from the server, so that filling it is not taken for an
    /// edit; from then on an edit of an unchanged record makes it Modified.
    /// </summary>
    [GraphQLIgnore]
    public void UseTraceDataChanges() => _TraceDataChanges = true;

    private void OnDataChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (_TraceDataChanges && e.PropertyName != nameof(ModelState) && ModelState == ModelState.Unchanged)
            ModelState = ModelState.Modified;
    }
}
