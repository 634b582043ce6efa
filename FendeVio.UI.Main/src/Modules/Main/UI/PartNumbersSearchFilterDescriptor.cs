/*
 * Builds a LINQ filter that matches a search term against a newline-separated list of part numbers
 * held in one string member. CreateFilterExpression turns the member into a call to the private
 * Filter method. Filter splits the list and hands each entry to MatchesPartNumber, which runs a
 * case-insensitive substring test, first on the raw text and then with the characters matched by
 * Part.InvalidPartNumberRe removed from both sides.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Telerik.Windows.Data;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI
{
    public sealed class PartNumbersSearchFilterDescriptor : FilterDescriptor
    {
        public const string PartNumbersSearchTextMember = "PartNumbersSearchText";

        private static readonly MethodInfo FilterMethodInfo = typeof(PartNumbersSearchFilterDescriptor)
            .GetMethod(nameof(Filter), BindingFlags.NonPublic | BindingFlags.Static);

        public PartNumbersSearchFilterDescriptor(string member = PartNumbersSearchTextMember)
            : base(member, FilterOperator.Contains, UnsetValue)
        {
        }

        public override Expression CreateFilterExpression(Expression instance)
        {
            // While no value has been set, a constant is returned instead of a call, so no
            // per-item test is built.
            if (Value == UnsetValue)
                return Expression.Constant(Value);

            try
            {
                // Boxing to object lets Filter take any member type, and members that are not
                // strings fail its type test. Expression.Property throws ArgumentException when
                // the member is not a property of the item type. A Value that is not a string
                // makes Expression.Call throw the same exception, and both land in the catch.
                var memberAccessExpression = Expression.Convert(
                    Expression.Property(instance, Member),
                    typeof(object));
                return Expression.Call(
                    null,
                    FilterMethodInfo,
                    memberAccessExpression,
                    Expression.Constant(Value));
            }
            catch (ArgumentException)
            {
                return Expression.Constant(UnsetValue);
            }
        }

        // Any part in the newline-separated list may match the query, and invalid-number
        // characters are stripped from both sides.
        private static bool Filter(object any, string searchValue)
        {
            if (any is not string value || string.IsNullOrWhiteSpace(value))
                return false;
            if (string.IsNullOrWhiteSpace(searchValue))
                return true;

            var parts = value.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Any(partNumber => MatchesPartNumber(partNumber, searchValue));
        }

        private static bool MatchesPartNumber(string partNumber, string searchWord)
        {
            // Filter rejects blank search values and drops empty parts, so it does not reach this
            // branch. Called directly, an empty search word matches any non-null part, and a null
            // part never matches.
            if (string.IsNullOrEmpty(partNumber) || string.IsNullOrEmpty(searchWord))
                return partNumber?.IndexOf(searchWord, StringComparison.CurrentCultureIgnoreCase) >= 0;

            if (partNumber.IndexOf(searchWord, StringComparison.CurrentCultureIgnoreCase) >= 0)
                return true;

            var cleanPartNumber = Part.InvalidPartNumberRe.Replace(partNumber, string.Empty);
            var cleanSearchWord = Part.InvalidPartNumberRe.Replace(searchWord, string.Empty);
            // If nothing was stripped from either side, the cleaned strings equal the raw ones
            // that already failed, so false is returned without repeating the test. A search word
            // that is stripped to nothing is also rejected rather than matching everything.
            var hasInvalidChars = cleanPartNumber != partNumber || cleanSearchWord != searchWord;

            return hasInvalidChars
                   && !string.IsNullOrEmpty(cleanSearchWord)
                   && cleanPartNumber.IndexOf(cleanSearchWord, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
    }
}
