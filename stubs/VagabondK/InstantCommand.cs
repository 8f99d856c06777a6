// Stand-in for VagabondK's InstantCommand and IInstantCommand (the MVVM host framework is not
// served). They live in namespace System, as the client's adaptors name them.
using System.Windows.Input;

namespace System;

public interface IInstantCommand : ICommand
{
    void RaiseCanExecuteChanged();
}

/// <summary>
/// A command over a delegate; without a can-execute delegate it is always enabled.
/// </summary>
public class InstantCommand(Action execute, Func<bool>? canExecute = null) : IInstantCommand
{
    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => canExecute?.Invoke() ?? true;

    public void Execute(object? parameter) => execute();

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
