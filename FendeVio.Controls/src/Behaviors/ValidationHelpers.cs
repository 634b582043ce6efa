using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FendeVio.Controls.Behaviors
{
    /// <summary>
    /// Attached properties that keep a TextBox's validation display hidden until the box first gets
    /// keyboard focus.
    /// </summary>
    class ValidationHelpers
    {
        /// <summary>
        /// Each change runs SetupErrorTemplate. Only TextBox targets react.
        /// </summary>
        public static readonly DependencyProperty HideValidationUntilTouch =
            DependencyProperty.RegisterAttached("HideValidationUntilTouch", typeof(bool), typeof(ValidationHelpers),
                  new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SetupErrorTemplate));

        public static bool GetHideValidationUntilTouch(DependencyObject obj)
        {
            return (bool)obj.GetValue(HideValidationUntilTouch);
        }

        public static void SetHideValidationUntilTouch(DependencyObject obj, bool value)
        {
            obj.SetValue(HideValidationUntilTouch, value);
        }

        /// <summary>
        /// Holds the TextBox's original error template while an empty template stands in for it.
        /// </summary>
        public static readonly DependencyProperty ErrorTemplateProperty = DependencyProperty.RegisterAttached("ErrorTemplate", typeof(ControlTemplate), typeof(ValidationHelpers), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.NotDataBindable));

        public static ControlTemplate GetErrorTemplate(DependencyObject obj)
        {
            return (ControlTemplate)obj.GetValue(ErrorTemplateProperty);
        }

        public static void SetErrorTemplate(DependencyObject obj, ControlTemplate value)
        {
            obj.SetValue(ErrorTemplateProperty, value);
        }

        public static void SetupErrorTemplate(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is TextBox textbox)
            {
                if (GetHideValidationUntilTouch(textbox))
                {
                    //Save the current Error Template
                    if (GetErrorTemplate(textbox) == null)
                        SetErrorTemplate(textbox, Validation.GetErrorTemplate(textbox));

                    //Clear any validation messages initially
                    Validation.SetErrorTemplate(textbox, new ControlTemplate());

                    //Add in handler to show validation once they have been in the control.
                    textbox.GotKeyboardFocus += EnableValidation;
                }
                else
                {
                    //Remove the handler if we no longer want this functionality
                    textbox.GotKeyboardFocus -= EnableValidation;

                    // Restores the saved template if one was stored. Otherwise the current,
                    // possibly empty, template stays.
                    var currentErrorTemplate = GetErrorTemplate(textbox);
                    if (currentErrorTemplate != null)
                        Validation.SetErrorTemplate(textbox, GetErrorTemplate(textbox));
                }
            }
        }

        /// <summary>
        /// Detaches itself on first focus, so it runs at most once each time hiding is enabled.
        /// </summary>
        static async void EnableValidation(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.Source is TextBox textbox)
            {
                //Clean up the old handlers for this behaviour
                textbox.GotKeyboardFocus -= EnableValidation;

                // Read before the delay. The template shown afterwards is the one saved at this
                // point.
                var controlTemplate = GetErrorTemplate(textbox);

                //delay to allow for focus to catch up with where we were clicked. i.e. into the error message hopefully
                await Task.Delay(2000);

                //Show the error message
                Validation.SetErrorTemplate(textbox, controlTemplate);
            }
        }
    }
}
