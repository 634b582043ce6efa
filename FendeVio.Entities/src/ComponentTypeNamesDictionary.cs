/*
 * Maps string names to ComponentType values for COM through IComponentTypeNameDictionary; lookups
 * use the default comparer, so names are case-sensitive.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IComponentTypeNameDictionary))]
    public class ComponentTypeNamesDictionary : Dictionary<string, ComponentType>, IComponentTypeNameDictionary
    {

    }
}
