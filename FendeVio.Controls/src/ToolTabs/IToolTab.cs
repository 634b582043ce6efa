/*
 * Tool tab that is activated, deactivated and raises ButtonClicked with a string.
 */
#region using

using System;

#endregion

namespace FendeVio.Controls.ToolTabs {
  public interface IToolTab {
    event EventHandler<string> ButtonClicked;
    void Activate();
    void Deactivate();
  }
}
