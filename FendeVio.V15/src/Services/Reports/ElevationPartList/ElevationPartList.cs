/*
 * A COM-visible list of elevation part items that can return a re-sorted copy of itself, sorted by
 * property names given as strings. SortBy turns each name into a compiled key selector through
 * BuildPredicate. It orders by the first name and breaks ties with the rest, and it leaves the
 * original list unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services.Reports.ElevationPartList
{
    [ComVisible(true)]
    [Guid("7e3c0e30-3d55-4525-af69-264cf25dfba1")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IElevationPartList))]
    public class ElevationPartList : List<ElevationPartListItem>, IElevationPartList
    {
        public ElevationPartList()
        {
            
        }

        public ElevationPartList(IEnumerable<ElevationPartListItem> items) : base(items)
        {

        }
        IEnumerator IElevationPartList.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns a new list; for example, {"PartNumber","Length"} sorts by part number, then by
        /// length within equal part numbers. The array is passed by reference but never reassigned,
        /// and a null or empty array throws before any sorting.
        /// </summary>
        public ElevationPartList SortBy(ref string[] properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            if (properties.Length == 0)
            {
                throw new ArgumentException("Properties array argument cannot be empty", nameof(properties));
            }
            IOrderedEnumerable<ElevationPartListItem> sorted;
            // OrderBy and ThenBy are stable, so items with equal keys keep their current relative
            // order.
            sorted = Enumerable.OrderBy(this, BuildPredicate(properties[0]));
            for (int i = 1; i < properties.Length; i++)
            {
                string propertyName = properties[i];
                sorted = Enumerable.ThenBy(sorted, BuildPredicate(properties[i]));
            }
            // The sort is deferred and only runs when this constructor enumerates it.
            return new ElevationPartList(sorted);
        }

        
        /// <summary>
        /// Compiles li =&gt; (object)li.&lt;propertyName&gt;; the conversion boxes value-type
        /// properties so one delegate type fits them all, and sorting then compares keys with the
        /// default object comparer. The lookup is case-sensitive and needs a public property;
        /// otherwise it throws a plain Exception naming the property and the type.
        /// </summary>
        public static Func<ElevationPartListItem, object> BuildPredicate(string propertyName)
        {
            Type type = typeof(ElevationPartListItem);

            var parameter = Expression.Parameter(type, "li");

            var member = type.GetProperty(propertyName) as MemberInfo;
                
            if (member == null)
            {
                throw new Exception("Invalid property name passed to Sort By function '" + propertyName + "' for type '" + type.Name + "'");
            }

            return Expression.Lambda<Func<ElevationPartListItem, object>>(
                    Expression.Convert(
                        Expression.MakeMemberAccess(parameter, member), typeof(object))
                        ,
                    parameter
                ).Compile();
        }
    }
}
