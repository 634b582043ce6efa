/*
 * A COM-visible list of parts report lines that can return sorted or filtered copies of itself to
 * COM callers. SortBy builds one compiled key selector per property name through BuildPredicate
 * and chains them. Filter narrows a copy by each criterion that is set. Both leave this list
 * unchanged and return a new PartsReportListItems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;

namespace FendeVio.Services.Reports.ElevationPartList
{
    [ComVisible(true)]
    [Guid("1d7834cb-9900-4ef2-b772-42e1fbce216f")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IPartsReportList))]
    public class PartsReportListItems : List<PartsReportListItem>, IPartsReportList
    {
        public PartsReportListItems()
        {
            
        }

        public PartsReportListItems(IEnumerable<PartsReportListItem> items) : base(items)
        {

        }
        IEnumerator IPartsReportList.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns a new list ordered by the first named property, with each later name breaking
        /// ties; for example, {"ElevationSortIndex","PartNumber"} groups lines by elevation order,
        /// then by part number. Null or empty input throws, and the referenced array is never
        /// reassigned.
        /// </summary>
        public PartsReportListItems SortBy(ref string[] properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            if (properties.Length == 0)
            {
                throw new ArgumentException("Properties array argument cannot be empty", nameof(properties));
            }
            IOrderedEnumerable<PartsReportListItem> sorted;
            sorted = Enumerable.OrderBy(this, BuildPredicate(properties[0]));
            for (int i = 1; i < properties.Length; i++)
            {
                string propertyName = properties[i];
                sorted = Enumerable.ThenBy(sorted, BuildPredicate(properties[i]));
            }
            return new PartsReportListItems(sorted);
        }

        
        /// <summary>
        /// Compiles li =&gt; (object)li.&lt;propertyName&gt;; boxing lets value-type properties
        /// share one delegate type, and ordering then compares keys with the default object
        /// comparer. The lookup is case-sensitive over public properties, and an unknown name
        /// throws a plain Exception naming the property and the type.
        /// </summary>
        public static Func<PartsReportListItem, object> BuildPredicate(string propertyName)
        {
            Type type = typeof(PartsReportListItem);

            var parameter = Expression.Parameter(type, "li");

            var member = type.GetProperty(propertyName) as MemberInfo;
                
            if (member == null)
            {
                throw new Exception("Invalid property name passed to Sort By function '" + propertyName + "' for type '" + type.Name + "'");
            }

            return Expression.Lambda<Func<PartsReportListItem, object>>(
                    Expression.Convert(
                        Expression.MakeMemberAccess(parameter, member), typeof(object))
                        ,
                    parameter
                ).Compile();
        }

        /// <summary>
        /// Criteria combine with AND and are applied lazily, then materialized into the returned
        /// list. A null filter object throws, and when every criterion is blank or inactive, all
        /// lines are kept.
        /// </summary>
        public PartsReportListItems Filter(PartsReportListFilter parameters)
        {
            var c = System.Globalization.CultureInfo.CurrentCulture;
            // Works on a copy so the filters never change this list.
            IEnumerable<PartsReportListItem> results = new List<PartsReportListItem>(this);

            // If some line's part number equals the text ignoring case, only exact matches stay;
            // otherwise the text is used as a case-sensitive prefix. For example, "AB1" against
            // "ab1" and "AB10" keeps only "ab1", while "AB" keeps "AB10" but not "ab1".
            if (!string.IsNullOrWhiteSpace(parameters.PartNumber))
            {
                if (results.Any(i => i.PartNumber.Equals(parameters.PartNumber, StringComparison.CurrentCultureIgnoreCase)) )
                {
                    results = results.Where(i => i.PartNumber.Equals(parameters.PartNumber, StringComparison.CurrentCultureIgnoreCase));
                }
                else
                {
                    results = results.Where(i => i.PartNumber.StartsWith(parameters.PartNumber));
                }
            }

            if (parameters.QuantityFilterIsActive)
            {
                results = results.Where(i => i.Quantity == parameters.Quantity);
            }

            // Whether an exact match exists is decided over the whole list, not over the lines
            // left so far. If one does, only exact matches stay; otherwise any part type that
            // contains the text ignoring case is kept, so "mull" matches "Mullion".
            if (!string.IsNullOrWhiteSpace(parameters.PartType))
            {
                if (this.Any(i => i.PartType.Equals(parameters.PartType, StringComparison.CurrentCultureIgnoreCase)))
                {
                    results = results.Where(i => i.PartType.Equals(parameters.PartType, StringComparison.CurrentCultureIgnoreCase));
                }
                else
                {
                    results = results.Where(i => i.PartType.IndexOf(parameters.PartType, StringComparison.CurrentCultureIgnoreCase) >= 0);
                }
            }

            // Uses exact floating-point equality, so a length of 47.999 does not match 48.
            if (parameters.LengthFilterIsActive)
            {
                results = results.Where(i => i.Length == parameters.Length);
            }

            // Keeps lines whose description contains the text as a case-insensitive substring
            // under the current culture.
            if (!string.IsNullOrWhiteSpace(parameters.Description))
            {
                results = results.Where(i => System.Globalization.CultureInfo.CurrentCulture.CompareInfo.IndexOf(i.Description, parameters.Description, System.Globalization.CompareOptions.IgnoreCase) >= 0);
            }

            return new PartsReportListItems(results);
        }
    }
}
