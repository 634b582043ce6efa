// Stand-in for Telerik UI for WPF (Telerik.Windows.Data): only the members this tree calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Telerik.Windows.Data
{
    /// <summary>An observable collection whose change notifications can be held back.</summary>
    public class RadObservableCollection<T> : ObservableCollection<T>
    {
        private int _suspendCount;
        private bool _changedWhileSuspended;

        public RadObservableCollection() { }

        public RadObservableCollection(IEnumerable<T> items) : base(items) { }

        public bool NotificationsSuspended => _suspendCount > 0;

        public void SuspendNotifications() => _suspendCount++;

        public void ResumeNotifications()
        {
            if (_suspendCount > 0 && --_suspendCount == 0 && _changedWhileSuspended)
            {
                _changedWhileSuspended = false;
                base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            SuspendNotifications();
            foreach (var item in items) Add(item);
            ResumeNotifications();
        }

        public int RemoveAll(Func<T, bool> predicate)
        {
            int removed = 0;
            for (int i = Count - 1; i >= 0; i--)
            {
                if (predicate(this[i])) { RemoveAt(i); removed++; }
            }
            return removed;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (NotificationsSuspended)
            {
                _changedWhileSuspended = true;
                return;
            }
            base.OnCollectionChanged(e);
        }
    }

    public interface IDescriptor { }

    public interface IFilterDescriptor : IDescriptor, INotifyPropertyChanged
    {
        Expression CreateFilterExpression(Expression instance);
    }

    public interface ISortDescriptor : IDescriptor { }

    public interface IGroupDescriptor : IDescriptor { }

    public enum FilterOperator
    {
        IsLessThan,
        IsLessThanOrEqualTo,
        IsEqualTo,
        IsNotEqualTo,
        IsGreaterThanOrEqualTo,
        IsGreaterThan,
        StartsWith,
        EndsWith,
        Contains,
        DoesNotContain,
        IsContainedIn,
        IsNotContainedIn,
        IsNull,
        IsNotNull,
        IsEmpty,
        IsNotEmpty
    }

    public enum FilterCompositionLogicalOperator
    {
        And,
        Or
    }

    public abstract class FilterDescriptorBase : IFilterDescriptor
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public virtual Expression CreateFilterExpression(Expression instance)
        {
            var parameter = instance as ParameterExpression ?? Expression.Parameter(instance?.Type ?? typeof(object), "item");
            return CreateFilterExpression(parameter);
        }

        /// <summary>
        /// This returns a constant true, and FilterDescriptor does not override it, so a
        /// FilterDescriptor here lets every item through; Telerik's FilterDescriptor builds a
        /// comparison of Member against Value using Operator.
        /// </summary>
        protected virtual Expression CreateFilterExpression(ParameterExpression parameterExpression)
            => Expression.Constant(true);
    }

    public abstract class OperatorValueFilterDescriptorBase : FilterDescriptorBase
    {
        /// <summary>The value that marks a descriptor as not filtering.</summary>
        public static readonly object UnsetValue = new object();

        private FilterOperator _operator;
        private object _value = UnsetValue;

        public FilterOperator Operator
        {
            get => _operator;
            set { _operator = value; OnPropertyChanged(nameof(Operator)); }
        }

        public object Value
        {
            get => _value;
            set { _value = value; OnPropertyChanged(nameof(Value)); }
        }

        public bool IsCaseSensitive { get; set; }

        public bool IsActive => !ReferenceEquals(_value, UnsetValue);
    }

    public class FilterDescriptor : OperatorValueFilterDescriptorBase
    {
        private string _member;

        public FilterDescriptor() { }

        public FilterDescriptor(string member, FilterOperator filterOperator, object filterValue)
        {
            _member = member;
            Operator = filterOperator;
            Value = filterValue;
        }

        public FilterDescriptor(string member, FilterOperator filterOperator, object filterValue, bool isCaseSensitive)
            : this(member, filterOperator, filterValue)
        {
            IsCaseSensitive = isCaseSensitive;
        }

        public string Member
        {
            get => _member;
            set { _member = value; OnPropertyChanged(nameof(Member)); }
        }

        public Type MemberType { get; set; }
    }

    /// <summary>
    /// FilteringExpression is only stored, and this stub's filter expression is always true;
    /// Telerik filters with the given lambda.
    /// </summary>
    public class FilterDescriptor<T> : FilterDescriptorBase
    {
        public Expression<Func<T, bool>> FilteringExpression { get; set; }
    }

    public class FilterDescriptorCollection : RadObservableCollection<IFilterDescriptor> { }

    /// <summary>
    /// In this stub the child descriptors and LogicalOperator do not shape the expression, so every
    /// item passes; Telerik joins the children's expressions with And or Or.
    /// </summary>
    public class CompositeFilterDescriptor : FilterDescriptorBase
    {
        private FilterCompositionLogicalOperator _logicalOperator;

        public FilterCompositionLogicalOperator LogicalOperator
        {
            get => _logicalOperator;
            set { _logicalOperator = value; OnPropertyChanged(nameof(LogicalOperator)); }
        }

        public FilterDescriptorCollection FilterDescriptors { get; } = new FilterDescriptorCollection();

        public void SuspendNotifications() => FilterDescriptors.SuspendNotifications();

        public void ResumeNotifications() => FilterDescriptors.ResumeNotifications();
    }

    public class SortDescriptor : ISortDescriptor
    {
        public string Member { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }

    public class GroupDescriptor : IGroupDescriptor
    {
        public string Member { get; set; }
        public ListSortDirection? SortDirection { get; set; }
        public object DisplayContent { get; set; }
    }

    public class SortDescriptorCollection : RadObservableCollection<ISortDescriptor> { }

    public class GroupDescriptorCollection : RadObservableCollection<IGroupDescriptor> { }

    /// <summary>Something whose change notifications can be held back (the stand-in sends none while held).</summary>
    public interface ISuspendNotifications
    {
        void SuspendNotifications();

        void ResumeNotifications();
    }
}

namespace Telerik.Windows.Data
{
    /// <summary>How a child table's rows are found from a parent row (kept, not applied).</summary>
    public abstract class TableRelation { }

    public class PropertyRelation : TableRelation
    {
        public string ParentPropertyName { get; set; }
    }
}
