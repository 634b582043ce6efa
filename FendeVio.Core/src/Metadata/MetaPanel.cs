/*
 * Describes one panel of an elevation: its number, position, width, regions and the horizontals
 * spanning it, with an optional operable window. The horizontal that stands for the panel's head
 * is chosen by assembly type, preferring a head or transom horizontal over a vertical glazing
 * gasket.
 */
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Models.Assemblies;

namespace FendeVio.Core.Metadata
{
    public class MetaPanel : MetaColumn
    {
        public MetaPanel()
        {
            Horizontals = new List<MetaHorizontal>();
        }

        public int Number { get; set; }
        /// <summary>
        /// True only when this panel's number equals the entrance command's StartPanel. With no
        /// entrance the comparison is against null and gives false.
        /// </summary>
        public override bool IsFirstInEntrance => Entrance?.Command.StartPanel == this.Number;

        public double Y { get; set; }
        public double Width { get; set; }
        public bool IsFixedWidth { get; set; }
        public List<MetaHorizontal> Horizontals { get; set; }
        public MetaOperableWindow Window { get; set; }


        public Region Region { get; internal set; }
        public Region RegionMinusReceptors { get; internal set; }
        public bool InterruptSillReceptor { get; set; }
        public bool InterruptHeadReceptor { get; set; }

        public MetaHorizontal GetHorizontalRepresentingHead()
        {
            var meta = Horizontals.FirstOrDefault(h => h.Assembly.Type == Models.Assemblies.AssemblyType.Head || h.Assembly.Type == Models.Assemblies.AssemblyType.TransomHorizontal);

            if (meta == null)
            {
                meta = Horizontals.FirstOrDefault(h => h.Assembly.Type == Models.Assemblies.AssemblyType.VerticalGlazingGasket);
            }

            return meta;
        }
    }
}
