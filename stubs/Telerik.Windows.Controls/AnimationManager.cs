// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): only the members this tree calls.
// Nothing animates in the stand-ins; the attached values are only stored.
using System.Windows;

namespace Telerik.Windows.Controls.Animation
{
    /// <summary>Picks the animation an element plays.</summary>
    public class AnimationSelector
    {
    }
}

namespace Telerik.Windows.Controls
{
    using Telerik.Windows.Controls.Animation;

    public static class AnimationManager
    {
        public static readonly DependencyProperty IsAnimationEnabledProperty =
            DependencyProperty.RegisterAttached("IsAnimationEnabled", typeof(bool), typeof(AnimationManager), new PropertyMetadata(true));

        public static readonly DependencyProperty AnimationSelectorProperty =
            DependencyProperty.RegisterAttached("AnimationSelector", typeof(AnimationSelector), typeof(AnimationManager));

        public static bool GetIsAnimationEnabled(DependencyObject element) => (bool)element.GetValue(IsAnimationEnabledProperty);

        public static void SetIsAnimationEnabled(DependencyObject element, bool value) => element.SetValue(IsAnimationEnabledProperty, value);

        public static AnimationSelector GetAnimationSelector(DependencyObject element) => (AnimationSelector)element.GetValue(AnimationSelectorProperty);

        public static void SetAnimationSelector(DependencyObject element, AnimationSelector value) => element.SetValue(AnimationSelectorProperty, value);
    }
}
