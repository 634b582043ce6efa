/*
 * Copies an ArrayList into a new List<T> in the same order, converting each element to T with
 * Visual Basic conversion rules.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.VisualBasic.CompilerServices;

namespace FendeVioCore
{
    internal static class ArrayListExtensions
	{
		public static List<T> ToList<T>(ArrayList list)
		{
			var returnVar = new List<T>();
			foreach (object item in list)
			{
				returnVar.Add(Conversions.ToGenericParameter<T>(item));
			}
			return returnVar;
		}
	}
}
