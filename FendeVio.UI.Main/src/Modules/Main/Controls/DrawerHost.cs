/*
 * Hosts main content next to a drawer panel. IsDrawerOpen holds whether the drawer is open, and
 * the DrawerOpen and DrawerClosed visual states show it. The drawer opens or closes when the bool
 * is set directly or through its two-way binding, or when OpenDrawerCommand or CloseDrawerCommand
 * reaches the command bindings added in the constructor. Each effective change of IsDrawerOpen
 * moves the visual state, and a change to true also raises DrawerOpened. When the mouse leaves the
 * template's PART_Drawer element, the control executes CloseDrawerCommand, which raises
 * DrawerClosing before the flag drops to false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace FendeVio.Modules.Main.Controls
{
    /// <summary>
    /// The template may supply PART_Drawer; without it the control still opens and closes, but
    /// nothing closes it on mouse leave.
    /// </summary>
    [TemplatePart(Name = TemplateDrawerPartName, Type = typeof(FrameworkElement))]
    public class DrawerHost : ContentControl
    {
        public const string TemplateDrawerPartName = "PART_Drawer";
        public const string DrawerOpenStateName = "DrawerOpen";
        public const string DrawerClosedStateName = "DrawerClosed";

        /// <summary>
        /// These commands are static so any element inside the host can execute them; they act on a
        /// DrawerHost through the command bindings its constructor adds.
        /// </summary>
        public static readonly RoutedCommand OpenDrawerCommand = new RoutedCommand();
        public static readonly RoutedCommand CloseDrawerCommand = new RoutedCommand();

        /// <summary>
        /// Holds the drawer part from the current template, so its MouseLeave handler can be
        /// removed when the template is replaced.
        /// </summary>
        protected FrameworkElement _drawerElement;

        public static readonly DependencyProperty DrawerContentProperty =
            DependencyProperty.Register(nameof(DrawerContent), typeof(object), typeof(DrawerHost),
                new PropertyMetadata(null));

        public static readonly DependencyProperty DrawerContentTemplateProperty =
            DependencyProperty.Register(nameof(DrawerContentTemplate), typeof(DataTemplate), typeof(DrawerHost), new PropertyMetadata(null));

        public static readonly DependencyProperty DrawerBackgroundProperty =
            DependencyProperty.Register(nameof(DrawerBackground), typeof(Brush), typeof(DrawerHost),
                new PropertyMetadata(null));

        /// <summary>
        /// Binds two-way by default, so a bound source flag follows opens and closes made by the
        /// commands or by mouse leave.
        /// </summary>
        public static readonly DependencyProperty IsDrawerOpenProperty =
            DependencyProperty.Register(nameof(IsDrawerOpen),
                typeof(bool),
                typeof(DrawerHost),
                new FrameworkPropertyMetadata(
                    default(bool),
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IsDrawerOpenPropertyChangedCallback)
            );

        public static readonly RoutedEvent DrawerOpenedEvent =
            EventManager.RegisterRoutedEvent(nameof(DrawerOpened), RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventArgs>),
                typeof(DrawerHost));

        /// <summary>
        /// Raised only by CloseDrawerHandler, before IsDrawerOpen becomes false; setting
        /// IsDrawerOpen to false directly does not raise it.
        /// </summary>
        public static readonly RoutedEvent DrawerClosingEvent =
            EventManager.RegisterRoutedEvent(nameof(DrawerClosing), RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventArgs>),
                typeof(DrawerHost));

        static DrawerHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawerHost),
                new FrameworkPropertyMetadata(typeof(DrawerHost)));
        }

        public DrawerHost()
        {
            CommandBindings.Add(new CommandBinding(OpenDrawerCommand,
                new ExecutedRoutedEventHandler(OpenDrawerHandler)));
            CommandBindings.Add(new CommandBinding(CloseDrawerCommand,
                new ExecutedRoutedEventHandler(CloseDrawerHandler)));
        }

        public object DrawerContent
        {
            get { return GetValue(DrawerContentProperty); }
            set { SetValue(DrawerContentProperty, value); }
        }

        public DataTemplate DrawerContentTemplate
        {
            get { return (DataTemplate)GetValue(DrawerContentTemplateProperty); }
            set { SetValue(DrawerContentTemplateProperty, value); }
        }

        public Brush DrawerBackground
        {
            get { return (Brush)GetValue(DrawerBackgroundProperty); }
            set { SetValue(DrawerBackgroundProperty, value); }
        }
        public bool IsDrawerOpen
        {
            get { return (bool)GetValue(IsDrawerOpenProperty); }
            set { SetValue(IsDrawerOpenProperty, value); }
        }
        private static void IsDrawerOpenPropertyChangedCallback(DependencyObject dependencyObject,
    DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            IsDrawerOpenPropertyChanged(dependencyObject, dependencyPropertyChangedEventArgs);
        }

        /// <summary>
        /// Runs after each effective change of IsDrawerOpen; the property system does not call it
        /// when the property is set to the value it already holds.
        /// </summary>
        private static void IsDrawerOpenPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            DrawerHost drawerHost = (DrawerHost)dependencyObject;
            drawerHost.UpdateVisualStates();

            // Only opening raises an event here; closing is announced by CloseDrawerHandler
            // instead.
            if ((bool)dependencyPropertyChangedEventArgs.NewValue)
            {
                RaiseDrawerOpened(drawerHost);
            }
        }

        private static void RaiseDrawerOpened(DrawerHost drawerHost)
        {
            drawerHost.OnDrawerOpened(new RoutedEventArgs(DrawerOpenedEvent));
        }

        private void UpdateVisualStates(bool useTransitions = true)
        {
            // Live changes animate through transitions; OnApplyTemplate passes false so a newly
            // applied template starts in the right state without animating.
            VisualStateManager.GoToState(this, IsDrawerOpen ? DrawerOpenStateName : DrawerClosedStateName , useTransitions);
        }

        public event EventHandler<RoutedEventArgs> DrawerOpened
        {
            add { AddHandler(DrawerOpenedEvent, value); }
            remove { RemoveHandler(DrawerOpenedEvent, value); }
        }

        protected void OnDrawerOpened(RoutedEventArgs eventArgs)
        {
            RaiseEvent(eventArgs);
        }

        public event EventHandler<RoutedEventArgs> DrawerClosing
        {
            add { AddHandler(DrawerClosingEvent, value); }
            remove { RemoveHandler(DrawerClosingEvent, value); }
        }

        protected void OnDrawerClosing(RoutedEventArgs eventArgs)
        {
            RaiseEvent(eventArgs);
        }

        public override void OnApplyTemplate()
        {
            // Unhooks the previous template's drawer first, so after re-templating an element that
            // is no longer shown cannot close the drawer on mouse leave.
            if (_drawerElement is not null)
            {
                _drawerElement.MouseLeave -= MouseLeaveEventHandler;
            }

            base.OnApplyTemplate();

            // Null when the template has no PART_Drawer or that part is not a FrameworkElement;
            // the MouseLeave hook is then skipped.
            _drawerElement = GetTemplateChild(TemplateDrawerPartName) as FrameworkElement;

            if (_drawerElement is not null)
            {
                _drawerElement.MouseLeave += MouseLeaveEventHandler;
            }

            UpdateVisualStates(false);
        }

        private void CloseDrawerHandler(object sender, ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            // Does nothing if another binding has already handled this execution.
            if (executedRoutedEventArgs.Handled)
                return;

            // DrawerClosing is raised while IsDrawerOpen is still true, so handlers see the drawer
            // in its open state.
            RoutedEventArgs eventArgs = new RoutedEventArgs(DrawerClosingEvent);
            OnDrawerClosing(eventArgs);

            // SetCurrentValue rather than SetValue keeps any binding on IsDrawerOpen in place; a
            // two-way binding then pushes false back to its source.
            SetCurrentValue(IsDrawerOpenProperty, false);
            executedRoutedEventArgs.Handled = true;
        }

        private void OpenDrawerHandler(object sender, ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            if (executedRoutedEventArgs.Handled)
                return;

            SetCurrentValue(IsDrawerOpenProperty, true);

            executedRoutedEventArgs.Handled = true;
        }

        /// <summary>
        /// The drawer element is the command target, so the command routes from inside the template
        /// up to this host's CloseDrawerCommand binding.
        /// </summary>
        private void MouseLeaveEventHandler(object sender, MouseEventArgs e)
        {
            if (_drawerElement is null)
                return;
            CloseDrawerCommand.Execute(null, _drawerElement);
        }
    }
}
