/*
 * A WPF command that calls one action and ignores the parameter. It is enabled unless a check is
 * given that returns false.
 */
using System;
using System.Windows.Input;

/// <summary>
/// A command that runs an action, enabled while its optional check says so.
/// </summary>
public class RelayCommand : ICommand
{
    private readonly Action execute;
    private readonly Func<bool> canExecute;

    /// <summary>
    /// Raised only when RaiseCanExecuteChanged is called, so WPF rechecks CanExecute just then.
    /// </summary>
    public event EventHandler CanExecuteChanged;

    public RelayCommand(Action execute) : this(execute, null)
    {
    }

    public RelayCommand(Action execute, Func<bool> canExecute)
    {
        this.execute = execute;
        this.canExecute = canExecute;
    }

    public bool CanExecute(object parameter)
    {
        return canExecute == null || canExecute();
    }

    public void Execute(object parameter)
    {
        execute();
    }

    public void RaiseCanExecuteChanged()
    {
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
