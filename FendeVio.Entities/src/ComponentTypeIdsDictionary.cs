/*
 * Maps integer ids to ComponentType values; COM clients reach it only through
 * IComponentTypeIdDictionary, because no class interface is generated.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IComponentTypeIdDictionary))]
    public class ComponentTypeIdsDictionary : Dictionary<int, ComponentType>, IComponentTypeIdDictionary
    {
    }
}
