using System;
using System.Windows.Input;
using Serilog;

namespace Plugin.SailPlay.App.Wpf.Base
{
    /// <summary>
    /// Команда
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="execute">Исполняемый метод</param>
        public RelayCommand(Action<object> execute) : 
            base(execute, _ => true)
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="execute">Исполняемый метод</param>
        public RelayCommand(Action execute) : 
            base(_ => execute(), _ => true)
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="canExecute">Метод который выполняется для передачи в canExecute можно или нет исполнять execute метод</param>
        public RelayCommand(Func<object, bool> canExecute) : 
            base(_ => { }, arg => canExecute(arg))
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="canExecute">Метод который выполняется для передачи в canExecute можно или нет исполнять execute метод</param>
        public RelayCommand(Func<bool> canExecute) : 
            base(_ => { }, _ => canExecute())
        {
        }
        
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="execute">Исполняемый метод</param>
        /// <param name="canExecute">Метод который выполняется для передачи в canExecute можно или нет исполнять execute метод</param>
        public RelayCommand(Action<object> execute, Func<object, bool> canExecute) : 
            base(execute, arg => canExecute(arg))
        {
        }
        
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="execute">Исполняемый метод</param>
        /// <param name="canExecute">Метод который выполняется для передачи в canExecute можно или нет исполнять execute метод</param>
        public RelayCommand(Action execute, Func<object, bool> canExecute) : 
            base(_ => execute(), arg => canExecute(arg))
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="execute">Исполняемый метод</param>
        /// <param name="canExecute">Метод который выполняется для передачи в canExecute можно или нет исполнять execute метод</param>
        public RelayCommand(Action execute, Func<bool> canExecute) : 
            base(_ => execute(), _ => canExecute())
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="execute">Исполняемый метод</param>
        /// <param name="canExecute">Метод который выполняется для передачи в canExecute можно или нет исполнять execute метод</param>
        public RelayCommand(Action<object> execute, Func<bool> canExecute) : 
            base(execute, _ => canExecute())
        {
        }
    }
    
    /// <summary>
    /// Команда
    /// </summary>
    /// <typeparam name="T">Тип параметра для метода</typeparam>
    public class RelayCommand<T> : ICommand
    {
        internal readonly Action<object> _execute;
        internal readonly Func<object, bool> _canExecute;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="execute">Исполняемый метод</param>
        /// <param name="canExecute">Метод который выполняется для передачи в canExecute можно или нет исполнять execute метод</param>
        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            // A parameter of the wrong type throws on the cast. For a value type T, a null
            // parameter also throws. In both cases the exception is caught and logged in Execute
            // or CanExecute.
            void Execute(object o) => execute((T) o);
            // A null predicate means the command is always executable. The ?. skips the whole
            // call, so no cast happens either: RelayCommand<int> with a null parameter and no
            // predicate returns true.
            bool CanExecute(object o) => canExecute?.Invoke((T) o) ?? true;

            _execute = Execute;
            _canExecute = CanExecute;
        }

        /// <summary>
        /// Изменение возможности выполнения
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Handlers go to CommandManager.RequerySuggested, so WPF re-queries CanExecute on its
            // own after input and focus changes.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// Повторное выполнение метода canExecute
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // This invalidates every command, not only this one. Call it when state changes
            // outside user input, for example from a background task.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Проверка на вызов команды
        /// </summary>
        /// <param name="parameter">Параметр</param>
        public bool CanExecute(object parameter)
        {
            try
            {
                return _canExecute == null || _canExecute(parameter);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                // A throwing predicate disables the command instead of propagating into WPF's
                // requery.
                return false;
            }
        }

        /// <summary>
        /// Выполнение команды
        /// </summary>
        /// <param name="parameter">Параметр</param>
        public void Execute(object parameter)
        {
            try
            {
                _execute(parameter);
            }
            catch (Exception ex)
            {
                // Exceptions from the action are logged and not rethrown, so a failing command
                // never reaches the caller.
                Log.Error(ex, ex.Message);
            }
        }
    }
}
