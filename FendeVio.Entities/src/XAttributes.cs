using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    /// <summary>
    /// Represents keys and values for extended attributes.  Values are strings.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IXAttributes))]
    public class XAttributes : Dictionary<string, string>, IXAttributes
    {
       
    }
   
}
