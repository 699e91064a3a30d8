/*
 * Wraps a delegate as an invocable command with an optional guard, in a parameterless form and a
 * form that takes a T argument. Synchronous Actions are adapted to return Task.CompletedTask, so
 * Execute always returns a Task that callers can await. Execute does not consult CanExecute, so
 * callers must check the guard themselves.
 */
using System;
using System.Threading.Tasks;

namespace GarlaVia
{
    public sealed class Command
    {
        private readonly Func<bool> canExecute;
        private readonly Func<Task> execute;

        public Command(Action execute)
        {
            if (execute == null) { throw new ArgumentNullException("execute"); }
            // The Action runs synchronously inside this lambda, so its exceptions are thrown from
            // Execute itself rather than stored in the returned Task.
            this.execute = () => { execute(); return Task.CompletedTask; };
        }

        /// <summary>
        /// Chains to the single-delegate constructor first, so a null execute is rejected before
        /// canExecute is checked.
        /// </summary>
        public Command(Action execute, Func<bool> canExecute) : this(execute)
        {
            if (canExecute == null) { throw new ArgumentNullException("canExecute"); }
            this.canExecute = canExecute;
        }

        public Command(Func<Task> execute)
        {
            if (execute == null) { throw new ArgumentNullException("execute"); }
            this.execute = execute;
        }

        public Command(Func<Task> execute, Func<bool> canExecute) : this(execute)
        {
            if (canExecute == null) { throw new ArgumentNullException("canExecute"); }
            this.canExecute = canExecute;
        }

        public Task Execute()
        {
            return execute();
        }

        public bool CanExecute()
        {
            // With no guard supplied, the command can always execute.
            return canExecute == null || canExecute();
        }
    }

    public sealed class Command<T>
    {
        private readonly Func<T, bool> canExecute;
        private readonly Func<T, Task> execute;

        public Command(Action<T> execute)
        {
            if (execute == null) { throw new ArgumentNullException("execute"); }
            // Same adaptation as the parameterless form: the parameter is passed through, and any
            // exception surfaces directly from Execute.
            this.execute = obj => { execute(obj); return Task.CompletedTask; };
        }

        public Command(Action<T> execute, Func<T, bool> canExecute) : this(execute)
        {
            if (canExecute == null) { throw new ArgumentNullException("canExecute"); }
            this.canExecute = canExecute;
        }

        public Command(Func<T, Task> execute)
        {
            if (execute == null) { throw new ArgumentNullException("execute"); }
            this.execute = execute;
        }

        public Command(Func<T, Task> execute, Func<T, bool> canExecute) : this(execute)
        {
            if (canExecute == null) { throw new ArgumentNullException("canExecute"); }
            this.canExecute = canExecute;
        }

        public Task Execute(T parameter)
        {
            return execute(parameter);
        }

        public bool CanExecute(T parameter)
        {
            return canExecute == null || canExecute(parameter);
        }
    }
}
