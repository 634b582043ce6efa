/*
 * Builds a grid-wide text search as an OR of one filter per filterable column, and lets the single
 * search string change later without rebuilding those filters. CreateFilterDescriptors must run
 * first with the grid's columns; it chooses a descriptor type per column and remembers the
 * DisplayPartNumber composite. Setting Value then walks the existing descriptors and rewrites
 * their values in place, with notifications held until all are updated.
 * GridViewSearchFilterDescriptorItem turns its clause into a call to a static Filter method that
 * matches formatted text, requiring every whitespace-separated search word to appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using FendeVio.Models;
using FendeVio.UI.Common.Extensions;

namespace FendeVio.UI.Common.UI
{
    public sealed class GridViewSearchFilterDescriptor : CompositeFilterDescriptor
    {
        /// <summary>
        /// Kept so SetValue can find the DisplayPartNumber composite by reference; if several
        /// columns map to that member, only the last one built is remembered here.
        /// </summary>
        private CompositeFilterDescriptor displayPartNumberFilterDescriptor;

        /// <summary>
        /// Raw search text as typed; it is turned into a filter value only through GetValue.
        /// </summary>
        private string _value;
        public string Value
        {
            get { return _value; }
            set { SetValue(value); }
        }

        public GridViewSearchFilterDescriptor()
        {
            // Or means a row passes when any one column's clause matches the search text.
            this.LogicalOperator = FilterCompositionLogicalOperator.Or;
        }

        public void CreateFilterDescriptors(IEnumerable<GridViewColumn> columns)
        {
            if (columns == null)
                throw new ArgumentNullException("columns");

            // Notifications stay held until ResumeNotifications, so clearing and re-adding every
            // clause is seen as one change.
            this.SuspendNotifications();

            this.FilterDescriptors.Clear();

            // Computed once for all columns; a blank search becomes UnsetValue here.
            object value = GetValue();

            foreach (GridViewColumn column in columns)
            {
                if (!column.IsFilterable)
                    continue;

                string member = GetMember(column);

                // Order of checks matters: a CustomGridViewDataColumn or combo-box column gets its
                // own descriptor even if its member is DisplayPartNumber or PartNumber.
                if (column is CustomGridViewDataColumn)
                {
                    this.FilterDescriptors.Add(new CustomGridViewDataColumnFilterDescriptor(member, value));
                }
                else if (column is GridViewComboBoxColumn)
                {
                    this.FilterDescriptors.Add(new GridViewSearchFilterDescriptorItem(member, value));
                }
                else if (member == "DisplayPartNumber")
                {
                    // Two OR'ed Contains clauses: one with the raw text and one with the
                    // characters matched by Part.InvalidPartNumberRe removed, so either form can
                    // match.
                    displayPartNumberFilterDescriptor = new CompositeFilterDescriptor { LogicalOperator = FilterCompositionLogicalOperator.Or };
                    displayPartNumberFilterDescriptor.FilterDescriptors.Add(new FilterDescriptor(member, FilterOperator.Contains, value));
                    displayPartNumberFilterDescriptor.FilterDescriptors.Add(new FilterDescriptor(member, FilterOperator.Contains, value is string ? Part.InvalidPartNumberRe.Replace((string)value, string.Empty) : OperatorValueFilterDescriptorBase.UnsetValue));

                    this.FilterDescriptors.Add(displayPartNumberFilterDescriptor);
                }
                else if (member == "PartNumber")
                {
                    // The PartNumber clause starts out with the current raw value. SetValue gives
                    // it the raw value, with no stripping.
                    this.FilterDescriptors.Add(new FilterDescriptor(member, FilterOperator.Contains, value));
                }
                else if (!(column is DummyGridColumn))
                {
                    // Remaining filterable columns, except DummyGridColumn, use the text-based
                    // item so non-string values can still be searched.
                    this.FilterDescriptors.Add(new GridViewSearchFilterDescriptorItem(member, value));
                }
            }

            this.ResumeNotifications();
        }

        /// <summary>
        /// Combo-box columns prefer FilterMemberPath over the binding path; a bound column whose
        /// header text is "Part Number" maps to PartNumber whatever it binds to; unbound columns
        /// use FilterMemberPath.
        /// </summary>
        private static string GetMember(GridViewColumn column)
        {
            var dataColumn = column as GridViewBoundColumnBase;

            if (dataColumn != null)
            {
                var comboBoxColumn = column as GridViewComboBoxColumn;

                if (comboBoxColumn != null)
                {
                    return comboBoxColumn.FilterMemberPath ?? comboBoxColumn.DataMemberBinding.Path.Path;
                }
                if (column.Header.ToString() == "Part Number")
                {
                    return "PartNumber";
                }
                return dataColumn.DataMemberBinding.Path.Path;
            }
            else
            {
                return column.FilterMemberPath;
            }
        }

        private object GetValue()
        {
            // Null, empty or whitespace-only text yields UnsetValue, so clearing the box or typing
            // spaces sets every clause to the unset value.
            return !string.IsNullOrWhiteSpace(_value) ? _value : OperatorValueFilterDescriptorBase.UnsetValue;
        }

        private void SetValue(string value)
        {
            // The comparison ignores case, so changing only letter case keeps the old _value and
            // leaves the filters untouched; null to null also returns early.
            if (string.Equals(_value, value, StringComparison.CurrentCultureIgnoreCase))
                return;

            _value = value;

            this.SuspendNotifications();

            object newValue = GetValue();
            foreach (IFilterDescriptor fd in this.FilterDescriptors)
            {
                // Matched by reference; the composite's first child gets the raw text and the
                // second gets the stripped text, mirroring how CreateFilterDescriptors built them.
                if (fd == displayPartNumberFilterDescriptor)
                {
                    string stringValue = newValue as string;
                    if (stringValue != null)
                    {
                        (((FilterDescriptor)displayPartNumberFilterDescriptor.FilterDescriptors[0]).Value) = stringValue;
                        (((FilterDescriptor)displayPartNumberFilterDescriptor.FilterDescriptors[1]).Value) = Part.InvalidPartNumberRe.Replace(stringValue, string.Empty);
                    }
                    else
                    {
                        (((FilterDescriptor)displayPartNumberFilterDescriptor.FilterDescriptors[0]).Value) = OperatorValueFilterDescriptorBase.UnsetValue;
                        (((FilterDescriptor)displayPartNumberFilterDescriptor.FilterDescriptors[1]).Value) = OperatorValueFilterDescriptorBase.UnsetValue;
                    }
                }
                else
                {
                    // Only FilterDescriptor instances are updated; other descriptor types in the
                    // collection keep their old values.
                    FilterDescriptor fd2 = fd as FilterDescriptor;
                    if (fd2 != null)
                    {
                        // Any other single descriptor on DisplayPartNumber, such as an item built
                        // for a combo-box column bound to it, receives only the stripped text.
                        if (fd2.Member == "DisplayPartNumber")
                        {
                            string stringValue = newValue as string;
                            if (stringValue != null)
                            {
                                (fd2.Value) = Part.InvalidPartNumberRe.Replace(stringValue, string.Empty);
                            }
                            else
                            {
                                (fd2.Value) = OperatorValueFilterDescriptorBase.UnsetValue;
                            }
                        }
                        else
                        {
                            (fd2.Value) = newValue;
                        }
                    }
                }
            }

            this.ResumeNotifications();
        }
    }

    /// <summary>
    /// Adds nothing to CompositeFilterDescriptor beyond a parameterless constructor.
    /// </summary>
    public sealed class PartNumberFilterDescriptor : CompositeFilterDescriptor
    {

        public PartNumberFilterDescriptor()
        {
        }
    }

    /// <summary>
    /// A Contains clause whose expression calls the static Filter method, so the property value is
    /// matched through its text rather than as a string property.
    /// </summary>
    public sealed class GridViewSearchFilterDescriptorItem : FilterDescriptor
    {
        private static readonly MethodInfo FilterMethodInfo;
        static GridViewSearchFilterDescriptorItem()
        {
            // Looked up once by name through reflection; the lookup depends on Filter staying
            // private and static.
            FilterMethodInfo = typeof(GridViewSearchFilterDescriptorItem).GetMethod("Filter", BindingFlags.Static | BindingFlags.NonPublic);
        }

        public GridViewSearchFilterDescriptorItem(string member, object value)
            : base(member, FilterOperator.Contains, value)
        {
        }

        public override Expression CreateFilterExpression(Expression instance)
        {
            // With no search text, no predicate is built and the unset marker itself is returned
            // as a constant.
            if (this.Value == OperatorValueFilterDescriptorBase.UnsetValue)
                return Expression.Constant(this.Value);

            try
            {
                // Convert boxes value-type properties so they fit Filter's object parameter;
                // Expression.Property throws ArgumentException when the member is not a property
                // of the row type, handled below.
                Expression left = Expression.Convert(Expression.Property(instance, this.Member), typeof(object));

                return Expression.Call(null, FilterMethodInfo, left, Expression.Constant(this.Value));
            }
            catch (ArgumentException)
            {
                return Expression.Constant(OperatorValueFilterDescriptorBase.UnsetValue);
            }
        }

        /// <summary>
        /// Null and bool values never match; enums are matched by their GetDescription text,
        /// everything else by ToString.
        /// </summary>
        private static bool Filter(object any, string stringValue)
        {
            if (any == null)
                return false;
            if (any is bool)
                return false;

            var enumValue = any as Enum;
            if (enumValue != null)
                return Contains(enumValue.GetDescription(), stringValue);

            return Contains(any.ToString(), stringValue);
        }

        private static bool Contains(string lhs, string rhs)
        {
            // With an empty side, an empty search matches any non-null text and empty text matches
            // only an empty search.
            if (String.IsNullOrEmpty(lhs) || String.IsNullOrEmpty(rhs))
                return lhs != null && (lhs.IndexOf(rhs, StringComparison.CurrentCultureIgnoreCase) >= 0);

            // Words must all be found, in any order: "steel bolt" matches "Bolt M8 Steel" because
            // both words occur ignoring case.
            var searchWords = rhs.Split(new Char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // A search made only of whitespace splits into no words and matches everything.
            if (searchWords.Length == 0)
                return true;

            if (searchWords.Length == 1)
                return ContainsSingleWord(lhs, searchWords[0]);

            foreach (var searchWord in searchWords)
            {
                if (!ContainsSingleWord(lhs, searchWord))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Tries a plain case-insensitive substring match first, then a second match with
        /// separators stripped from both sides.
        /// </summary>
        private static bool ContainsSingleWord(string targetText, string searchWord)
        {
            if (string.IsNullOrEmpty(targetText) || string.IsNullOrEmpty(searchWord))
            {
                return targetText != null && (targetText.IndexOf(searchWord, StringComparison.CurrentCultureIgnoreCase) >= 0);
            }
            if (targetText.IndexOf(searchWord, StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                return true;
            }

            // Part number search ignores separators.
            string strippedTargetText = Part.InvalidPartNumberRe.Replace(targetText, string.Empty);
            string strippedSearchWord = Part.InvalidPartNumberRe.Replace(searchWord, string.Empty);

            // The stripped comparison only counts when stripping changed something, since
            // otherwise it repeats the failed direct check; a word made only of stripped
            // characters becomes empty and matches any text.
            return (!(strippedTargetText == targetText && strippedSearchWord == searchWord)) &&
                (strippedTargetText.IndexOf(strippedSearchWord, StringComparison.CurrentCultureIgnoreCase) >= 0);
        }
    }
}
