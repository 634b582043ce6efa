/*
 * Glazing minutes and laborer count for one frame type, which is held both by name and by
 * FrameTypeId.
 */
using System;

namespace FendeVio.Entities
{
    public class LaborFrameTypeGlazingTime
    {
        public int Id { get; set; }
        public String FrameType { get; set; }
        public float Laborers{ get; set; }
        public float Minutes { get; set; }
        public int FrameTypeId { get; set; }
    }
}
