/*
 * Bit flags for what implicit use covers; Default equals Itself.
 */
using System;

namespace FendeVio.Modules.Main.Annotations
{
  [Flags]
  public enum ImplicitUseTargetFlags
  {
    Default = Itself,
    Itself = 1,
    Members = 2,
    WithMembers = Itself | Members
  }
}
