/*
 * Declares how to show the change log window, with an optional close callback, and how to close
 * it.
 */
using System;

namespace FendeVio.Modules.Main.UI.Editor.ChangeLog;

public interface IChangeLogWindowService
{
    void Show(Action onClosed = null);

    void Close();
}
