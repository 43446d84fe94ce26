/*
 * Adds a typed, awaitable ExecuteAsync and a typed CanExecute to ICommand.
 */
using System.Threading.Tasks;
using System.Windows.Input;

public interface IAsyncCommand<T> : ICommand
{
    Task ExecuteAsync(T parameter);
    bool CanExecute(T parameter);
}
