/*
 * Wraps a Dictionary<object, object> with lookup, add, existence check, clear and snapshot methods
 * for values and keys. Short keys are widened to int on add, lookup and Exists, so a short 5 and
 * an int 5 address the same entry. Items, Keys, ItemList and KeyList each copy the current
 * contents. Because they all read the same unmodified dictionary, position n in a value list
 * matches position n in the key list.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic.CompilerServices;
using FendeVio.Entities.Lists;

namespace FendeVioCore
{
    public class DotNetDictionary
    {
        private Dictionary<object, object> _dict;

        public DotNetDictionary()
        {
            _dict = new Dictionary<object, object>();
        }

        public int Count
        {
            get { return _dict.Count; }
        }

        public object this[object key]
        {
            get
            {
                if (key.GetType() == typeof(short))
                    return _dict[Conversions.ToInteger(key)];
                else
                    return _dict[key];
            }
        }

        public void Add(object key, object value)
        {
            // Adding a key that is already present, including a short that matches an existing int
            // key, throws ArgumentException from the dictionary.
            if (key.GetType() == typeof(short))
                _dict.Add(Conversions.ToInteger(key), value);
            else
                _dict.Add(key, value);
        }

        public object[] Items()
        {
            // Count - 1 + 1 is just Count, so an empty dictionary yields a zero-length array.
            object[] items = new object[_dict.Count - 1 + 1];
            _dict.Values.CopyTo(items, 0);
            return items;
        }

        public object[] Keys()
        {
            object[] keys = new object[_dict.Count - 1 + 1];
            _dict.Keys.CopyTo(keys, 0);
            return keys;
        }

        public ObjectList ItemList()
        {
            ObjectList list = new ObjectList();

            foreach (var pair in _dict)
            {
                list.Add(pair.Value);
            }

            return list;
        }

        public ObjectList KeyList()
        {
            ObjectList list = new ObjectList();

            foreach (var pair in _dict)
            {
                list.Add(pair.Key);
            }

            return list;
        }

        public bool Exists(object key)
        {
            if (key != null && key.GetType() == typeof(short))
                return _dict.ContainsKey(Conversions.ToInteger(key));
            return _dict.ContainsKey(key);
        }

        public void RemoveAll()
        {
            _dict.Clear();
        }
    }
}
