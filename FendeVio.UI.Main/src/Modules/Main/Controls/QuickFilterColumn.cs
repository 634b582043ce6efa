using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FendeVio.Modules.Main.Services;
using Prism.Ioc;

namespace FendeVio.Modules.Main.Controls
{
    /// <summary>
    /// Host for the quick-filter rail on a list shell. The template binds against this
    /// control's bindable properties:
    ///
    /// <list type="bullet">
    /// <item><see cref="Header"/> / <see cref="CollapseToolTip"/> / <see cref="ExpandToolTip"/> —
    /// the per-instance caption + tooltips that flip when the column collapses.</item>
    /// <item><see cref="IsCollapsed"/> — binds <c>TwoWay</c> by default to the caller-supplied state.
    /// The toggle button drives the routed <see cref="ToggleCommand"/> handled here, so the
    /// binding stays in sync with the user's interaction.</item>
    /// <item><see cref="ShowBetaBadge"/> — drives the small "Beta" chip on the header.</item>
    /// <item><see cref="KeepClosed"/> — per-user persisted preference (stored on
    /// <c>EditorSettings.KeepQuickFilterClosed</c> inside the roaming user settings).
    /// When true, the panel starts collapsed; the value is resolved from the container
    /// when the control is constructed and written back when it changes after load.</item>
    /// </list>
    /// </summary>
    public class QuickFilterColumn : ContentControl
    {
        /// <summary>
        /// Routed rather than instance command so the template's toggle button can raise it and
        /// this control's CommandBinding catches it as it bubbles up.
        /// </summary>
        public static readonly RoutedCommand ToggleCommand = new RoutedCommand();

        public static readonly DependencyProperty IsCollapsedProperty = DependencyProperty.Register(
            nameof(IsCollapsed),
            typeof(bool),
            typeof(QuickFilterColumn),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty KeepClosedProperty = DependencyProperty.Register(
            nameof(KeepClosed),
            typeof(bool),
            typeof(QuickFilterColumn),
            new PropertyMetadata(false, OnKeepClosedChanged));

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header),
            typeof(string),
            typeof(QuickFilterColumn),
            new PropertyMetadata("Quick Filter"));

        public static readonly DependencyProperty CollapseToolTipProperty = DependencyProperty.Register(
            nameof(CollapseToolTip),
            typeof(string),
            typeof(QuickFilterColumn),
            new PropertyMetadata("Hide quick filter"));

        public static readonly DependencyProperty ExpandToolTipProperty = DependencyProperty.Register(
            nameof(ExpandToolTip),
            typeof(string),
            typeof(QuickFilterColumn),
            new PropertyMetadata("Show quick filter"));

        public static readonly DependencyProperty ShowBetaBadgeProperty = DependencyProperty.Register(
            nameof(ShowBetaBadge),
            typeof(bool),
            typeof(QuickFilterColumn),
            new PropertyMetadata(false));

        /// <summary>
        /// Set while the saved preference is applied in the constructor, so that applying it is not
        /// written back to user settings as a new change.
        /// </summary>
        private bool _suppressKeepClosedSave;

        public QuickFilterColumn()
        {
            // Handle the toggle command routed up from the collapse button in the template.
            CommandBindings.Add(new CommandBinding(ToggleCommand, ToggleHandler));
            // Runs before any template or binding is applied, so the saved state becomes the
            // starting value and a later local or bound value can still override it.
            ApplySavedClosedState();
        }

        public bool IsCollapsed
        {
            get => (bool)GetValue(IsCollapsedProperty);
            set => SetValue(IsCollapsedProperty, value);
        }

        /// <summary>
        /// Per-user preference. Default <c>false</c> so the panel opens in the expanded state.
        /// When the saved preference is <c>true</c>, <see cref="IsCollapsed"/> is set to <c>true</c>
        /// while the control is constructed.
        /// </summary>
        public bool KeepClosed
        {
            get => (bool)GetValue(KeepClosedProperty);
            set => SetValue(KeepClosedProperty, value);
        }

        private static void OnKeepClosedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Changes before the control is loaded are ignored, so only user-driven changes after
            // load reach persistence.
            if (d is not QuickFilterColumn column || column._suppressKeepClosedSave || !column.IsLoaded)
                return;
            if (e.NewValue is not bool keep)
                return;
            // Writing the preference is best effort; a missing container or service, or a failure
            // inside the call, leaves the UI state unchanged and throws nothing.
            try
            {
                var container = ContainerLocator.Container;
                container?.Resolve<IUserSettingsService>()
                    ?.SetKeepQuickFilterClosed(keep);
            }
            catch (Exception)
            {
            }
        }

        private void ApplySavedClosedState()
        {
            _suppressKeepClosedSave = true;
            try
            {
                var container = ContainerLocator.Container;
                var settings = container
                    ?.Resolve<IUserSettingsService>()
                    ?.RoamingUserSettings;

                // A missing container, service, settings object or EditorSettings all count as
                // false, so the panel starts expanded.
                var keep = settings?.EditorSettings?.KeepQuickFilterClosed == true;
                // SetCurrentValue keeps any binding on IsCollapsed in place instead of replacing
                // it with a local value.
                if (keep)
                    SetCurrentValue(IsCollapsedProperty, true);

                // Set even when false, so the property shows the saved state while the suppress
                // flag blocks the change callback from saving it again.
                SetCurrentValue(KeepClosedProperty, keep);
            }
            catch (Exception)
            {
            }
            finally
            {
                _suppressKeepClosedSave = false;
            }
        }

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public string CollapseToolTip
        {
            get => (string)GetValue(CollapseToolTipProperty);
            set => SetValue(CollapseToolTipProperty, value);
        }

        public string ExpandToolTip
        {
            get => (string)GetValue(ExpandToolTipProperty);
            set => SetValue(ExpandToolTipProperty, value);
        }

        public bool ShowBetaBadge
        {
            get => (bool)GetValue(ShowBetaBadgeProperty);
            set => SetValue(ShowBetaBadgeProperty, value);
        }

        private void ToggleHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Stops the toggle from running twice when an inner element has already handled the
            // same routed command.
            if (e.Handled)
                return;
            // Two-way bind means this assignment also updates whatever host supplied the initial
            // value. Keeps the rail's collapse state owned by the caller.
            SetCurrentValue(IsCollapsedProperty, !IsCollapsed);
            e.Handled = true;
        }

        /// <summary>
        /// When collapsed, prefer the strip's desired width so the column always leaves room
        /// for the vertical handle.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var measured = base.MeasureOverride(constraint);
            if (!IsCollapsed)
                return measured;

            if (GetTemplateChild("Strip") is not FrameworkElement strip)
                return measured;

            var stripWidth = strip.DesiredSize.Width;
            // Falls back to the normal measure while the strip has not yet produced a usable
            // width, for example before its first measure pass.
            if (stripWidth <= 0 || double.IsNaN(stripWidth) || double.IsInfinity(stripWidth))
                return measured;

            return new Size(stripWidth, measured.Height);
        }
    }
}
