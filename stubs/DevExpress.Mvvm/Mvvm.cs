// Stand-in for the DevExpress MVVM library (DevExpress.Mvvm, .Native, .POCO), not served:
// ViewModelBase change notification, a synchronous Messenger with weak recipients, DelegateCommand,
// DelegateCommandFactory and ViewModelSource.Create. Only members the code calls; no public
// properties on ViewModelBase, so XmlSerializer output of derived models is unchanged.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> expression)
        {
            RaisePropertyChanged(GetPropertyName(expression));
        }

        protected void RaisePropertiesChanged(params string[] propertyNames)
        {
            if (propertyNames == null) return;
            foreach (var name in propertyNames) RaisePropertyChanged(name);
        }

        public static string GetPropertyName<T>(Expression<Func<T>> expression)
        {
            var body = expression.Body as MemberExpression
                       ?? (expression.Body as UnaryExpression)?.Operand as MemberExpression;
            if (body == null) throw new ArgumentException("expression is no property access");
            return body.Member.Name;
        }
    }

    public abstract class ViewModelBase : BindableBase
    {
    }

    public interface IMessenger
    {
        void Register<TMessage>(object recipient, Action<TMessage> action);
        void Send<TMessage>(TMessage message);
        void Unregister(object recipient);
    }

    /// <summary>Synchronous messenger; recipients are held weakly so registering does not keep them alive.</summary>
    public class Messenger : IMessenger
    {
        private static IMessenger _default = new Messenger();
        public static IMessenger Default { get { return _default; } set { _default = value ?? new Messenger(); } }

        private class Subscription
        {
            public WeakReference Recipient;
            public Type MessageType;
            // a handler on the recipient itself is held by its method only, so the recipient can be collected
            public System.Reflection.MethodInfo Method;
            public Delegate Action;

            public Action<TMessage> Resolve<TMessage>()
            {
                if (Action != null) return (Action<TMessage>)Action;
                var target = Recipient.Target;
                return target == null ? null : (Action<TMessage>)Delegate.CreateDelegate(typeof(Action<TMessage>), target, Method);
            }
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            var s = new Subscription { Recipient = new WeakReference(recipient), MessageType = typeof(TMessage) };
            if (recipient != null && ReferenceEquals(action.Target, recipient)) s.Method = action.Method;
            else s.Action = action;
            lock (_subscriptions) _subscriptions.Add(s);
        }

        public void Send<TMessage>(TMessage message)
        {
            var targets = new List<Action<TMessage>>();
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => !s.Recipient.IsAlive);
                foreach (var s in _subscriptions)
                {
                    if (s.MessageType != typeof(TMessage)) continue;
                    var action = s.Resolve<TMessage>();
                    if (action != null) targets.Add(action);
                }
            }
            foreach (var action in targets) action(message);
        }

        public void Unregister(object recipient)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => !s.Recipient.IsAlive || ReferenceEquals(s.Recipient.Target, recipient));
        }
    }

    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action execute) : this(execute, null) { }

        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();
        public void Execute(object parameter) { if (CanExecute(parameter)) _execute?.Invoke(); }
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}

namespace DevExpress.Mvvm.Native
{
    public static class DelegateCommandFactory
    {
        public static DelegateCommand Create(Action execute) => new DelegateCommand(execute);
    }
}

namespace DevExpress.Mvvm.POCO
{
    public static class ViewModelSource
    {
        /// <summary>Creates the view model by running the given constructor expression.</summary>
        public static T Create<T>(Expression<Func<T>> constructorExpression) where T : class
        {
            return constructorExpression.Compile()();
        }
    }
}
