/*
 * Wraps a delegate as a command whose callbacks receive the current badge state along with the
 * command parameter. The ICommand entry points read that state from the BadgeManager singleton.
 * CanExecute then rejects a null state and defers to the supplied predicate. Execute runs either
 * the synchronous action or awaits the task-returning one. IsEnabled is a master switch that also
 * raises CanExecuteChanged.
 */
using SolsaTec.Badge.Models;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using SolsaTec.Badge;

namespace SolsaTec.Badge.UICore.UIMessage
{
    public class BadgeCommand : ICommand
    {
        private EventHandler _canExecuteChanged;
        /// <summary>
        /// Only one of this and _taskAction is set, depending on which constructor ran, and Execute
        /// tries this one first.
        /// </summary>
        private readonly Action<BadgeState, object> _executeAction;
        private readonly Func<BadgeState, object, Task> _taskAction;
        private readonly Func<BadgeState, object, bool> _canExecuteFunc;

        private bool _isEnabled = true;

        public BadgeCommand(Action<BadgeState, object> execute, Func<BadgeState, object, bool> canExecute = null)
        {
            _executeAction = execute;
            // With no predicate, the command can run whenever a non-null state exists.
            _canExecuteFunc = canExecute ?? ((models, c) => true);
        }

        public BadgeCommand(Func<BadgeState, object, Task> executeTask, Func<BadgeState, object, bool> canExecute = null)
        {
            _taskAction = executeTask;
            _canExecuteFunc = canExecute ?? ((models, c) => true);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                EventHandler expected;
                EventHandler canExecuteChanged = _canExecuteChanged;
                // Lock-free add that retries until no other thread replaced the delegate between
                // the read and the swap; CompareExchange returns the value it found, so a mismatch
                // means a lost race.
                do
                {
                    expected = canExecuteChanged;
                    EventHandler updated = (EventHandler)Delegate.Combine(expected, value);
                    canExecuteChanged = Interlocked.CompareExchange<EventHandler>(ref _canExecuteChanged, updated, expected);
                }
                while (canExecuteChanged != expected);
            }
            remove
            {
                EventHandler expected;
                EventHandler canExecuteChanged = _canExecuteChanged;
                do
                {
                    expected = canExecuteChanged;
                    EventHandler updated = (EventHandler)Delegate.Remove(expected, value);
                    canExecuteChanged = Interlocked.CompareExchange<EventHandler>(ref _canExecuteChanged, updated, expected);
                }
                while (canExecuteChanged != expected);
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // The event is raised even when the value is unchanged.
                _isEnabled = value;
                OnCanExecuteChanged();
            }
        }

        bool ICommand.CanExecute(object parameter)
        {
            if (!IsEnabled)
            {
                return false;
            }

            return CanExecute(GetCurrentState(), parameter);
        }

        /// <summary>
        /// As an async void method, a fault in the awaited task is not returned to the caller but
        /// is raised on the synchronization context.
        /// </summary>
        async void ICommand.Execute(object parameter)
        {
            await Execute(GetCurrentState(), parameter);
        }

        public bool CanExecute(BadgeState state, object parameter)
        {
            if (state == null)
            {
                return false;
            }
            return _canExecuteFunc(state, parameter);
        }

        public async Task Execute(BadgeState state, object parameter)
        {
            // Execute does not consult CanExecute, so a null state is passed straight to the
            // delegate.
            if (_executeAction != null)
            {
                _executeAction(state, parameter);
            }
            else
            {
                Task task = _taskAction?.Invoke(state, parameter);
                if (task != null)
                {
                    await task;
                }
            }
        }

        protected virtual void OnCanExecuteChanged()
        {
            _canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }


        private static BadgeState GetCurrentState()
        {
            return BadgeManager.Instance.BadgeWindowViewModel.CurrentBadgeState;
        }
    }
}
