/*
 * Chooses the style for each grid row from the Handling value of an AssemblyPartViewModel item,
 * returning CountStyle, MeasureStyle or OptimizeStyle.
 */
#nullable enable

using System.Windows;
using System.Windows.Controls;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.FramingSystems;

namespace FendeVio.Modules.Main.UI.DoorFrames
{
  public class AssemblyHandlingStyleSelector : StyleSelector
  {
    public Style OptimizeStyle { get; set; }
    public Style CountStyle { get; set; }
    public Style MeasureStyle { get; set; }
    public override Style? SelectStyle(object item, DependencyObject container)
    {
      if (item is AssemblyPartViewModel assemblyPart)
      {
        switch (assemblyPart.Handling)
        {
          case PartHandling.Count:
            return this.CountStyle;
          case PartHandling.Measure:
            return this.MeasureStyle;
          case PartHandling.Optimize:
            return this.OptimizeStyle;
          default:
            // A Handling value other than Count, Measure or Optimize throws rather than falling
            // back to a style.
            throw new Exception("Unexpected PartHandling value");
        }
      }
      // Items of any other type get null, so the container keeps its default style.
      return null;
    }
  }
}
