// Stand-in for Prism.Core (Prism.Commands): only the members this tree calls. DelegateCommand raises
// CanExecuteChanged on the thread that made it and follows properties named by ObservesProperty /
// ObservesCanExecute through INotifyPropertyChanged.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand, IActiveAware
    {
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;
        private readonly HashSet<string> _observedPropertiesExpressions = new();
        private bool _isActive;

        public virtual event EventHandler CanExecuteChanged;
        public virtual event EventHandler IsActiveChanged;

        protected virtual void OnCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null) return;
            if (_synchronizationContext != null && _synchronizationContext != SynchronizationContext.Current)
                _synchronizationContext.Post(_ => handler.Invoke(this, EventArgs.Empty), null);
            else
                handler.Invoke(this, EventArgs.Empty);
        }

        public void RaiseCanExecuteChanged() => OnCanExecuteChanged();

        void ICommand.Execute(object parameter) => Execute(parameter);
        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);

        protected abstract void Execute(object parameter);
        protected abstract bool CanExecute(object parameter);

        protected internal void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
        {
            var key = propertyExpression.ToString();
            if (!_observedPropertiesExpressions.Add(key))
                throw new ArgumentException($"{key} is already being observed.", nameof(propertyExpression));
            PropertyObserver.Observes(propertyExpression, RaiseCanExecuteChanged);
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value) return;
                _isActive = value;
                OnIsActiveChanged();
            }
        }

        protected virtual void OnIsActiveChanged() => IsActiveChanged?.Invoke(this, EventArgs.Empty);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _executeMethod;
        private Func<bool> _canExecuteMethod;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true) { }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            if (executeMethod == null || canExecuteMethod == null)
                throw new ArgumentNullException(nameof(executeMethod), "Neither the executeMethod nor the canExecuteMethod delegates can be null.");
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        public void Execute() => _executeMethod();
        public bool CanExecute() => _canExecuteMethod();

        protected override void Execute(object parameter) => Execute();
        protected override bool CanExecute(object parameter) => CanExecute();

        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        public DelegateCommand ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            _canExecuteMethod = canExecuteExpression.Compile();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _executeMethod;
        private Func<T, bool> _canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true) { }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            if (executeMethod == null || canExecuteMethod == null)
                throw new ArgumentNullException(nameof(executeMethod), "Neither the executeMethod nor the canExecuteMethod delegates can be null.");
            var genericType = typeof(T);
            if (genericType.IsValueType && Nullable.GetUnderlyingType(genericType) == null)
                throw new InvalidCastException("T for DelegateCommand<T> is not an object nor Nullable.");
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        public void Execute(T parameter) => _executeMethod(parameter);
        public bool CanExecute(T parameter) => _canExecuteMethod(parameter);

        protected override void Execute(object parameter) => Execute((T)parameter);
        protected override bool CanExecute(object parameter) => CanExecute((T)parameter);

        public DelegateCommand<T> ObservesProperty<TType>(Expression<Func<TType>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        public DelegateCommand<T> ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            var compiled = canExecuteExpression.Compile();
            _canExecuteMethod = _ => compiled();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }
    }

    /// <summary>Follows a chain of properties (<c>() =&gt; A.B.C</c>), calling back when any link changes.</summary>
    internal sealed class PropertyObserver
    {
        private readonly Action _action;

        private PropertyObserver(Expression propertyExpression, Action action)
        {
            _action = action;
            var members = new Stack<PropertyInfo>();
            var expression = propertyExpression;
            while (expression is MemberExpression member)
            {
                if (member.Member is PropertyInfo property) members.Push(property);
                else if (member.Member is FieldInfo && member.Expression is ConstantExpression)
                {
                    // A captured variable or field: the chain starts at its value.
                    var root = Expression.Lambda<Func<object>>(Expression.Convert(member, typeof(object))).Compile()();
                    Build(members, root as INotifyPropertyChanged);
                    return;
                }
                else throw new NotSupportedException("Operation not supported for the given expression type. Only MemberExpression and ConstantExpression are currently supported.");
                expression = member.Expression;
            }
            if (expression is not ConstantExpression constant)
                throw new NotSupportedException("Operation not supported for the given expression type. Only MemberExpression and ConstantExpression are currently supported.");
            Build(members, constant.Value as INotifyPropertyChanged);
        }

        private void Build(Stack<PropertyInfo> members, INotifyPropertyChanged root)
        {
            if (members.Count == 0) return;
            var links = members.ToList();
            var node = new Node(links, 0, _action);
            node.Attach(root);
        }

        internal static PropertyObserver Observes<T>(Expression<Func<T>> propertyExpression, Action action)
            => new(propertyExpression.Body, action);

        private sealed class Node
        {
            private readonly List<PropertyInfo> _links;
            private readonly int _index;
            private readonly Action _action;
            private INotifyPropertyChanged _source;
            private Node _next;

            public Node(List<PropertyInfo> links, int index, Action action)
            {
                _links = links;
                _index = index;
                _action = action;
            }

            public void Attach(INotifyPropertyChanged source)
            {
                if (_source != null) _source.PropertyChanged -= OnPropertyChanged;
                _next?.Attach(null);
                _source = source;
                if (_source == null) return;
                _source.PropertyChanged += OnPropertyChanged;
                if (_index + 1 < _links.Count)
                {
                    _next ??= new Node(_links, _index + 1, _action);
                    _next.Attach(_links[_index].GetValue(_source) as INotifyPropertyChanged);
                }
            }

            private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != _links[_index].Name) return;
                if (_index + 1 < _links.Count)
                {
                    _next ??= new Node(_links, _index + 1, _action);
                    _next.Attach(_links[_index].GetValue(_source) as INotifyPropertyChanged);
                }
                _action();
            }
        }
    }
}
