/*
 * A plain holder of a component id and its part row view models.
 */
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using FendeVio.Entities;

namespace FendeVio.Controls.FramingSystems
{
    public class ComponentViewModel
    {
        public int ComponentId { get; set; }
        public List<ComponentPartViewModel> ComponentParts { get; set; } = new List<ComponentPartViewModel>();
    }

}
