using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    /// <summary>
    /// Represents a dictionary containing a list of added components (by component number).
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IComponentDictionary))]
    public class ComponentDictionary : Dictionary<int, ComponentPartList>, IComponentDictionary
    {
        /// <summary>
        /// Returns a single flat list of components.
        /// </summary>
        /// <returns></returns>
        public ComponentList GetComponents()
        {
            // The list holds one entry per key in whatever order the dictionary enumerates, and
            // the part lists are shared rather than copied, so changes made through the result
            // also change the dictionary.
            return new ComponentList(Values);
        }
    }

    /// <summary>
    /// Represents a flat list of components.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IComponentList))]
    public class ComponentList: List<ComponentPartList>, IComponentList
    {
        public ComponentList(){}
        public ComponentList(IEnumerable<ComponentPartList> components): base(components){}

        /// <summary>
        /// Explicit implementation so COM callers that go through the IComponentList interface can
        /// enumerate the list.
        /// </summary>
        System.Collections.IEnumerator IComponentList.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Represents a group of components (a single line item in the job form's Additional Component/Part Grid).
    /// </summary>
    public class ComponentPart
    {
        public ComponentPart()
        {
            
        }

        /// <summary>
        /// Copies only the four fields SelectedPanel supplies; Id, SystemId, ComponentId, the
        /// spacing values and LastModified keep their defaults.
        /// </summary>
        public ComponentPart(SelectedPanel selectedPanel)
        {
            this.PartId = selectedPanel.PartId;
            this.Index = selectedPanel.Index;
            this.LengthAdjustment = selectedPanel.LengthAdjustment;
            this.Quantity = selectedPanel.Quantity;
        }

        /// <summary>
        /// Gets or sets unique id.
        /// </summary>
        public int Id { get; set; }


        public int PartId { get; set; }

        /// <summary>
        /// Gets or sets the id of the framing system to which this component belongs.
        /// </summary>
        public int SystemId { get; set; }


        public int ComponentId { get; set; }


        /// <summary>
        /// Gets or sets the number of pieces.
        /// </summary>
        public int Quantity { get; set; }


        /// <summary>
        /// Gets or sets the index value.
        /// COMPONENT_PER_CORNER_HORIZ = 'index' is L\R Jamb
        /// </summary>
        public int Index { get; set; }


        public float LengthAdjustment { get; set; }

        /// <summary>
        /// Gets or sets the date the item was last saved.
        /// </summary>
        public DateTime LastModified { get; set; }

        public double? Spacing { get; set; }
        public double? DistanceFromTheEnds { get; set; }

        /// <summary>
        /// MemberwiseClone is enough because every field is a value type or a nullable value type;
        /// DateTime is a value type, so rebuilding LastModified changes nothing.
        /// </summary>
        public ComponentPart DeepCopy()
        {
            var copy = (ComponentPart)MemberwiseClone();
            copy.LastModified = new DateTime(LastModified.Ticks);
            return copy;
        }

        /// <summary>
        /// Id and LastModified are left out, so a saved copy equals an unsaved one with the same
        /// contents. GetHashCode is not overridden, so do not use these objects as hash keys when
        /// relying on this equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            // LengthAdjustment is a float compared exactly, so values that differ only by rounding
            // are not equal.
            if ((obj is ComponentPart x) &&
                x.PartId == PartId &&
                x.SystemId == SystemId &&
                x.ComponentId == ComponentId &&
                x.Quantity == Quantity &&
                x.Index == Index &&
                x.LengthAdjustment == LengthAdjustment &&
                x.Spacing == Spacing &&
                x.DistanceFromTheEnds == DistanceFromTheEnds)
            {
                return true;
            }

            return false;
        }
    }//ComponentPart

    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IComponentPartList))]
    public class ComponentPartList : List<ComponentPart>, IComponentPartList
    {
        /// <summary>
        /// Explicit implementation so COM callers that go through the IComponentPartList interface
        /// can enumerate the list.
        /// </summary>
        System.Collections.IEnumerator IComponentPartList.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
