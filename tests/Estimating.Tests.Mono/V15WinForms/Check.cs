/*
 * Helpers for the WinForms control tests: Test pairs a name with its body in the shape the runners
 * enumerate, and Equal and True throw with a readable message so the runner counts the test as
 * failed.
 */
using System;
using System.Collections.Generic;

namespace Estimating.Tests.Mono.V15WinForms
{
    internal static class Check
    {
        public static KeyValuePair<string, Action> Test(string name, Action body)
        {
            return new KeyValuePair<string, Action>(name, body);
        }

        public static void Equal<T>(T expected, T actual, string what)
        {
            if (!EqualityComparer<T>.Default.Equals(expected, actual))
                throw new Exception(what + ": expected " + expected + ", got " + actual);
        }

        public static void True(bool condition, string what)
        {
            if (!condition) throw new Exception("expected " + what);
        }
    }
}
