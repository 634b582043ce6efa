/*
 * Lets XAML set a DesignIOProxy on a control through the attached "Proxy" property, and wires the
 * proxy to that control when the value is set.
 */
using System.Windows;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;

namespace FendeVio.Modules.Main.UI.Cad;

public class DesignIOProxyBehavior : DependencyObject
{
    public static readonly DependencyProperty ProxyProperty =
        DependencyProperty.RegisterAttached(
            "Proxy",
            typeof(DesignIOProxy),
            typeof(DesignIOProxyBehavior),
            new PropertyMetadata(null, ProxyPropertyChanged));

    public static DesignIOProxy GetProxy(UIElement target)
    {
        return (DesignIOProxy)target.GetValue(ProxyProperty); 
    }

    public static void SetProxy(UIElement target, DesignIOProxy value)
    {
        target.SetValue(ProxyProperty, value);
    }


    /// <summary>
    /// Acts only when the target is an Eyeshot Design and the new value is non-null; setting null
    /// or another proxy does not detach the old one.
    /// </summary>
    private static void ProxyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Check if the attached object is an Eyeshot Design control
        if (d is Design designControl && e.NewValue != null)
        {
            var proxy = e.NewValue as DesignIOProxy;
            proxy?.AttachControl(designControl);
        }
    }
}
