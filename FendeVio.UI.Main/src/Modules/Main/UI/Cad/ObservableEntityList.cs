/*
 * Gives Eyeshot Entity objects a named observable collection with range operations, built empty or
 * from an existing sequence.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using CalvaVex.Mvvm.Collections;

namespace FendeVio.Modules.Main.UI.Cad
{
    public class ObservableEntityList : ObservableRangeCollection<Entity>
    {
        public ObservableEntityList()
        {

        }

        public ObservableEntityList(IEnumerable<Entity> collection)
            : base(collection)
        {

        }
    }
}
