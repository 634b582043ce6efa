/*
 * Stores entries for the LAYOUT and BLOCKS tables. Each entry holds a checkBlocksorLayout flag,
 * two handles and a name. BlocksTableList returns one field of the first entry that has a given
 * flag and whose other named field matches a string.
 */
using System;
using VectorDraw.Generics;


namespace vdDXF 
{
    internal class BlocksTable
    {
        public checkBlocksorLayout m_flag;       /* enum BlocksorLayout_flag */
        public string m_handle;
        public string m_handle1;
        public string m_name;

        public BlocksTable(checkBlocksorLayout flag, string handle, string handle1, string name)
        {
            m_flag = flag;
            m_handle = handle;
            m_handle1 = handle1;
            m_name = name;
        }
    }
        //One for fast search in LAYOUT and BLOCKS table 
    internal class BlocksTableList : vdArray<BlocksTable>
    {
        /// <summary>
        /// Fields are picked by name through reflection, so fieldToSearch and fieldToReturn must be
        /// one of the public string fields: m_handle, m_handle1 or m_name. The first match wins,
        /// and the result is null when no entry matches. For example, SearchList(flag, "X",
        /// "m_name", "m_handle") returns the handle of the first entry with that flag whose name is
        /// "X".
        /// </summary>
        public string SearchList(checkBlocksorLayout flag, string strSearch, string fieldToSearch, string fieldToReturn)
        {
            foreach (BlocksTable bt in this)
            {
                if (bt.m_flag == flag)
                {
                    Type t = bt.GetType();
                    if ((string)t.GetField(fieldToSearch).GetValue(bt) == strSearch)
                    {
                        return (string)t.GetField(fieldToReturn).GetValue(bt);
                    }
                }
            }

            return null;
        }
    }
}
