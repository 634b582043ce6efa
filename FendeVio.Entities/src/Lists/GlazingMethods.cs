/*
 * Gives the fixed glazing method choices. Each new list holds its own copy of the three options,
 * in this order.
 */
using System.Collections.Generic;

namespace FendeVio.Entities.Lists
{
    public class GlazingMethod
    {
        public string Method { get; set; }
    }
    public class GlazingMethods : List<GlazingMethod>
    {
        public GlazingMethods()
        {
            this.Add(new GlazingMethod { Method = "Inside" });
            this.Add(new GlazingMethod {Method = "Outside"});
            this.Add(new GlazingMethod {Method = "Other" });
        }
    }
}
