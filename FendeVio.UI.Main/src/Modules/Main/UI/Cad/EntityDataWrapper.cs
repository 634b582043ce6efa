/*
 * Tag placed in an entity's EntityData; ClearHighlights matches its Type to find highlight
 * entities.
 */
using devDept.Eyeshot.Entities;

namespace FendeVio.Modules.Main.UI.Cad
{
  public class EntityDataWrapper
  {
    public object Metadata { get; set; }
    public string Type { get; set; }
    public bool IsCheckbox { get; set; }
    public Entity ParentPanelEntity { get; set; }
    public int? AssociatedPanelNumber { get; set; }
  }
}
