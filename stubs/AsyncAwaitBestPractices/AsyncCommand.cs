// Stand-in for the AsyncAwaitBestPractices.MVVM package (not served here): the async commands the app
// binds to its buttons. Like the package, Execute runs the task fire-and-forget and does not rethrow.
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AsyncAwaitBestPractices.MVVM
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();
    }

    public interface IAsyncCommand<in T> : ICommand
    {
        Task ExecuteAsync(T parameter);
    }

    public class AsyncCommand<T> : IAsyncCommand<T>
    {
        readonly Func<T, Task> _execute;

        public AsyncCommand(Func<T, Task> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => parameter == null || parameter is T;

        public Task ExecuteAsync(T parameter) => _execute(parameter);

        public async void Execute(object parameter)
        {
            try
            {
                await ExecuteAsync(parameter == null ? default : (T)parameter);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e);
            }
        }
    }

    public class AsyncCommand : AsyncCommand<object>, IAsyncCommand
    {
        public AsyncCommand(Func<Task> execute) : base(_ => execute())
        {
        }

        public Task ExecuteAsync() => ExecuteAsync(null);
    }
}
