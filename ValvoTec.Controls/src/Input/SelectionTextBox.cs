/*
 * A control whose only behavior is keying its default style to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValvoTec.Controls.Input
{
    public class SelectionTextBox : Control
    {
        static SelectionTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectionTextBox), new FrameworkPropertyMetadata(typeof(SelectionTextBox)));
        }
    }
}
