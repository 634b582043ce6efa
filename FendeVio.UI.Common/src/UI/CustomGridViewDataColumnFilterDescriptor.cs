/*
 * Filter descriptor that matches rows whose member, turned into text with ToString, contains the
 * filter value. The member is either a plain property name or an indexer form such as Prop[key] or
 * Prop[key].Sub. CreateFilterExpression builds the matching expression tree and wraps
 * reference-type parts in null guards, so a null value passes only an empty filter.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Telerik.Windows.Data;

namespace FendeVio.UI.Common.UI
{
    public sealed class CustomGridViewDataColumnFilterDescriptor : FilterDescriptor
    {
        private readonly MethodInfo _toStringMethodInfo;
        private readonly MethodInfo _containsMethodInfo;

        public CustomGridViewDataColumnFilterDescriptor(string member, object value)
        {
            // Every expression built later starts from a property with this name, so an empty or
            // whitespace name is rejected at construction.
            if (String.IsNullOrWhiteSpace(member))
            {
                throw new ArgumentException("member");
            }

            this.Member = member;
            this.Value = value;
            // Both method infos are resolved once here and reused by every expression this
            // descriptor builds.
            _toStringMethodInfo = typeof(object).GetMethod("ToString");
            if (_toStringMethodInfo == null)
            {
                throw new InvalidOperationException("Cannot get object.ToString method info.");
            }

            _containsMethodInfo = typeof(string).GetMethod("Contains", new Type[] { typeof(string) });
            if (_containsMethodInfo == null)
            {
                throw new InvalidOperationException("Cannot get string.Contains method info.");
            }
        }

        protected override Expression CreateFilterExpression(ParameterExpression parameter)
        {
            string prop = this.Member;
            int openingBracket = prop.IndexOf('[');
            int closingBracket = prop.IndexOf(']');
            Expression filterExpression;
            try
            {
                if (prop.Contains("["))
                {
                    prop = prop.Substring(0, openingBracket);
                    MemberExpression entityProperty = Expression.Property(parameter, prop);

                    // For Values[Color].Name: openingBracket is 6 and closingBracket is 12, so
                    // prop is Values and indexerStr is Substring(7, 5), which is Color.
                    var indexerStr = this.Member.Substring(openingBracket + 1, closingBracket - openingBracket - 1);

                    // Reads the indexer named Item with a string key, the equivalent of
                    // Values["Color"].
                    Expression indexedProperty = Expression.Property(entityProperty, "Item", Expression.Constant(indexerStr));
                    Expression indexedEntry = indexedProperty;

                    if (this.Member.Contains("]."))
                    {
                        // For Values[Color].Name this gives Name; all the text after the first dot
                        // is used as one property name.
                        var itemSubproperty = this.Member.Substring(this.Member.IndexOf('.') + 1);
                        indexedProperty = Expression.Property(indexedProperty, itemSubproperty);
                    }

                    MethodCallExpression convertToStringCall = Expression.Call(indexedProperty, _toStringMethodInfo);

                    var propValue = Expression.Constant(this.Value);
                    // An unset value becomes empty text, and every string contains "", so an unset
                    // filter lets every row through.
                    if (propValue.Value == OperatorValueFilterDescriptorBase.UnsetValue)
                    {
                        propValue = Expression.Constant(String.Empty);
                    }

                    MethodCallExpression containsCall = Expression.Call(convertToStringCall, _containsMethodInfo, propValue);
                    // The inner guard tests the sub-property and the outer guard tests the indexed
                    // entry, so a null entry is caught before its sub-property is read.
                    filterExpression = AddNullGuard(indexedProperty, containsCall, propValue);
                    // The two expressions differ only when a sub-property was appended.
                    if (indexedEntry != indexedProperty)
                    {
                        filterExpression = AddNullGuard(indexedEntry, filterExpression, propValue);
                    }
                }
                else
                {
                    MemberExpression prop1 = Expression.Property(parameter, prop);
                    MethodCallExpression convertToStringCall = Expression.Call(prop1, _toStringMethodInfo);

                    var propValue = Expression.Constant(this.Value);
                    if (propValue.Value == OperatorValueFilterDescriptorBase.UnsetValue)
                    {
                        propValue = Expression.Constant(String.Empty);
                    }

                    MethodCallExpression containsCall = Expression.Call(convertToStringCall, _containsMethodInfo, propValue);
                    filterExpression = AddNullGuard(prop1, containsCall, propValue);
                }
            }
            catch (ArgumentException)
            {
                // Expression.Property throws ArgumentException when the row type lacks the
                // property or indexer, and bad bracket positions make Substring throw
                // ArgumentOutOfRangeException, a subclass; either way the filter becomes the
                // constant UnsetValue instead of throwing.
                filterExpression = Expression.Constant(OperatorValueFilterDescriptorBase.UnsetValue);
            }

            return filterExpression;
        }

        /// <summary>
        /// A null member reads as empty text, so it passes only an empty filter, as every other
        /// row does.
        /// </summary>
        private Expression AddNullGuard(Expression instance, Expression body, Expression value)
        {
            // A value type cannot be null, so the body is returned unguarded.
            if (instance.Type.IsValueType)
            {
                return body;
            }

            return Expression.Condition(Expression.ReferenceEqual(instance, Expression.Constant(null, instance.Type)),
                Expression.Call(Expression.Constant(String.Empty), _containsMethodInfo, value), body);
        }
    }
}
