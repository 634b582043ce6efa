/*
 * A List<User> offered to COM through IUserList, which gives callers the indexer and Count,
 * enumeration, and Add, Remove, RemoveAt and Clear for editing the list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities.Lists
{
    public interface IUserList
    {
        User this[int index] { get; set; }
        int Count { get; }
        void Add(User value);
        void RemoveAt(int index);
        /// <summary>
        /// False when the user is not present; List&lt;T&gt;.Remove matches with the default
        /// equality comparer and removes only the first match.
        /// </summary>
        bool Remove(User value);
        [DispId(-4)]
        IEnumerator GetEnumerator();
        void Clear();
    }

    [ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IUserList))]
    public class UserList : List<User>, IUserList
    {
        public UserList()
        {
        }

        public UserList(IEnumerable<User> users)
            : base(users)
        {
        }


        /// <summary>
        /// Exposes the list enumerator to COM as NewEnum (DispId -4).
        /// </summary>
        IEnumerator IUserList.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
