// Stand-in for VagabondK's NotifyPropertyChangeObject (the MVVM host framework is not served):
// the Get/Set value store and the command cache that the client's view models call.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VagabondK;

/// <summary>
/// Keeps property values by name, so a property is one line of Get/Set and a change raises
/// PropertyChanged for binding.
/// </summary>
public abstract class NotifyPropertyChangeObject : INotifyPropertyChanged
{
    private readonly Dictionary<string, object?> _Values = [];
    private readonly Dictionary<string, InstantCommand> _Commands = [];

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// The default is returned, not stored, until the property is first set.
    /// </summary>
    protected T Get<T>(T defaultValue = default!, [CallerMemberName] string propertyName = "")
        => _Values.TryGetValue(propertyName, out var value) ? (T)value! : defaultValue;

    /// <summary>
    /// The factory runs once and its value is stored, so a collection default stays the same
    /// instance on every read.
    /// </summary>
    protected T Get<T>(Func<T> defaultValueFactory, [CallerMemberName] string propertyName = "")
    {
        if (!_Values.TryGetValue(propertyName, out var value))
            _Values[propertyName] = value = defaultValueFactory();
        return (T)value!;
    }

    /// <summary>
    /// Returns false and raises nothing when the value is equal to the stored one.
    /// </summary>
    protected bool Set<T>(T value, [CallerMemberName] string propertyName = "")
    {
        if (_Values.TryGetValue(propertyName, out var old) && Equals(old, value))
            return false;
        _Values[propertyName] = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        return true;
    }

    /// <summary>
    /// One command per property, created on first read.
    /// </summary>
    protected InstantCommand GetCommand(Action execute, [CallerMemberName] string propertyName = "")
    {
        if (!_Commands.TryGetValue(propertyName, out var command))
            _Commands[propertyName] = command = new InstantCommand(execute);
        return command;
    }
}
