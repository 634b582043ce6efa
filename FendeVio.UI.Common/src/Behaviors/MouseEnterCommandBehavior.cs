/*
 * Attached property that runs a command whenever the mouse enters a UIElement. The handler built
 * for the current command is kept in a private attached property, so the next change can find it
 * and detach it before adding a new one. A RoutedCommand is executed with the element as its
 * target, and any other ICommand with a null parameter.
 */
using System.Windows;
using System.Windows.Input;

namespace FendeVio.UI.Common.Behaviors
{
    public class MouseEnterCommandBehavior
    {
        public static readonly DependencyProperty OnMouseEnterCommandProperty =
            DependencyProperty.RegisterAttached("OnMouseEnterCommand", typeof(ICommand), typeof(MouseEnterCommandBehavior),
                new PropertyMetadata(OnCommandChanged));
        /// <summary>
        /// Holds the delegate last attached to MouseEnter, because a lambda can only be detached
        /// through the same instance.
        /// </summary>
        private static readonly DependencyProperty MouseEnterHandlerProperty =
            DependencyProperty.RegisterAttached("MouseEnterHandler", typeof(MouseEventHandler), typeof(MouseEnterCommandBehavior),
                new PropertyMetadata(null));
        public static ICommand GetOnMouseEnterCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(OnMouseEnterCommandProperty);
        }
        public static void SetOnMouseEnterCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(OnMouseEnterCommandProperty, value);
        }
        /// <summary>
        /// Every change removes the previous MouseEnter handler and adds one for the new command,
        /// so only the current command runs on hover.
        /// </summary>
        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement el)
            {
                var oldHandler = el.GetValue(MouseEnterHandlerProperty) as MouseEventHandler;
                if (oldHandler != null)
                {
                    el.MouseEnter -= oldHandler;
                    el.ClearValue(MouseEnterHandlerProperty);
                }

                var cmd = e.NewValue as RoutedCommand; // for RoutedCommand case
                if (cmd != null)
                {
                    MouseEventHandler handler = (s, args) =>
                    {
                        cmd.Execute(null, el);
                    };
                    el.MouseEnter += handler;
                    el.SetValue(MouseEnterHandlerProperty, handler);
                    // RoutedCommand also implements ICommand, so returning here keeps the next
                    // branch from attaching a second handler that would run the command twice.
                    return;
                }

                var cmd2 = e.NewValue as ICommand;     // for ICommand case
                // A null or non-command value leaves the element with no MouseEnter handler, which
                // switches the behavior off.
                if (cmd2 != null)
                {
                    MouseEventHandler handler2 = (s, args) => cmd2.Execute(null);
                    el.MouseEnter += handler2;
                    el.SetValue(MouseEnterHandlerProperty, handler2);
                }
            }
        }
    }
}
