/*
 * Gives Eyeshot Block objects a named observable collection with range operations, built empty or
 * from an existing sequence.
 */
using System.Collections.Generic;
using devDept.Eyeshot;
using CalvaVex.Mvvm.Collections;

namespace FendeVio.Modules.Main.UI.Cad
{
    public class ObservableBlockList : ObservableRangeCollection<Block>
    {
        public ObservableBlockList()
        {

        }

        public ObservableBlockList(IEnumerable<Block> collection)
            : base(collection)
        {

        }
    }
}
