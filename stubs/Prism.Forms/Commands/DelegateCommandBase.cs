// Stands in for Prism's DelegateCommandBase (Prism.Core, namespace Prism.Commands), which no registry serves.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly HashSet<string> _observed = new HashSet<string>();

        public event EventHandler CanExecuteChanged;

        /// <summary>Tells the bound controls to ask CanExecute again.</summary>
        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }

        protected virtual void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        void ICommand.Execute(object parameter)
        {
            Execute(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(parameter);
        }

        protected abstract void Execute(object parameter);

        protected abstract bool CanExecute(object parameter);

        /// <summary>Raises CanExecuteChanged whenever the property the expression reads (e.g. () => IsBusy) changes.</summary>
        protected internal void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
        {
            if (_observed.Add(propertyExpression.ToString()))
            {
                PropertyObserver.Observe(propertyExpression, RaiseCanExecuteChanged);
            }
        }
    }
}
