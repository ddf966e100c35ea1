/*
 * Extends ICommand with awaitable execution and its own CanExecute, in a parameterless form and in
 * a form typed to T.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace Fenmetor.BribeTec.Client.Core.Utils.Commands
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();

        bool CanExecute();
    }

    public interface IAsyncCommand<T> : ICommand
    {
        Task ExecuteAsync(T parameter);

        bool CanExecute(T parameter);
    }
}
