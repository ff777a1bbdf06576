/*
 * Provides ICommand wrappers for the view model: RelayCommand runs a delegate synchronously, and
 * RelayCommandAsync awaits a task and disables itself while it runs. Both tie CanExecuteChanged to
 * WPF's CommandManager, so controls re-query CanExecute on input and after invalidation.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DriverPro.ViewModels
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object>? _exec;
        private readonly Func<object, bool>? _canExec;

        /// <summary>
        /// Adapts parameterless delegates by ignoring the parameter; with no canExec, CanExecute
        /// always returns true.
        /// </summary>
        public RelayCommand(Action exec, Func<bool>? canExec = null)
            : this(_ => exec(), canExec == null ? null : _ => canExec()) { }

        public RelayCommand(Action<object>? exec, Func<object, bool>? canExec = null)
        {
            _exec = exec;
            _canExec = canExec;
        }

        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object? p) => _canExec?.Invoke(p!) ?? true;
        public void Execute(object? p) => _exec!.Invoke(p!);
    }

    public class RelayCommandAsync : ICommand
    {
        private readonly Func<object, Task> _exec;
        private bool _running;

        public RelayCommandAsync(Func<Task> exec) : this(_ => exec()) { }
        public RelayCommandAsync(Func<object, Task> exec) => _exec = exec;

        public event EventHandler? CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// The flag is per instance, so one command cannot overlap itself, but different commands
        /// can run together.
        /// </summary>
        public bool CanExecute(object? p) => !_running;
        public async void Execute(object? p)
        {
            _running = true;
            CommandManager.InvalidateRequerySuggested();
            // The flag is cleared and buttons re-queried even when the task throws; the exception
            // then leaves this async void method.
            try { await _exec(p!); }
            finally { _running = false; CommandManager.InvalidateRequerySuggested(); }
        }
    }
}
