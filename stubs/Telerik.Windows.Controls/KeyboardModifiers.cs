// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): which modifier keys are down, read from WPF's keyboard.
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    public static class KeyboardModifiers
    {
        public static bool IsShiftDown => (Keyboard.Modifiers & ModifierKeys.Shift) != 0;

        public static bool IsControlDown => (Keyboard.Modifiers & ModifierKeys.Control) != 0;
    }
}
