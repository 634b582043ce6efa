/*
 * Lets a TextBox treat Enter as a move to the next focusable element. The attached bool property
 * "Active" adds a static KeyDown handler when it is set to true and removes the handler when it is
 * set to false. Any object that is not a TextBox is ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FendeVio.UI.Common.Behaviors;

/// <summary>
/// Class that represents an enter key moves focus attached behavior to control objects
/// </summary>
public class EnterKeyMovesFocusBehavior : System.Windows.DependencyObject
{
    public static readonly DependencyProperty ActiveProperty =
			DependencyProperty.RegisterAttached("Active", typeof(bool),
			typeof(EnterKeyMovesFocusBehavior), new PropertyMetadata(false, ActivePropertyChanged));

		[AttachedPropertyBrowsableForChildren(IncludeDescendants = false)]
		[AttachedPropertyBrowsableForType(typeof(TextBox))]
		public static bool GetActive(DependencyObject obj)
		{
			return (bool)obj.GetValue(ActiveProperty);
		}
		public static void SetActive(DependencyObject @object, bool value)
		{
			@object.SetValue(ActiveProperty, value);
		}

		private static void ActivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is TextBox)
			{
				TextBox _textBox = d as TextBox;
// NewValue is a boxed bool, so a null value counts as false and detaches the handler. OnKeyDown is
// a static method, so the delegate built for removal equals the one that was added, and -= finds
// it and removes it.
if( e.NewValue as bool? ?? false)
				{
					_textBox.KeyDown += new KeyEventHandler(OnKeyDown);
				}
				else
				{
					_textBox.KeyDown -= new KeyEventHandler(OnKeyDown);
				}
			}
		}

		private static void OnKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Enter)
			{	
				// Marking the key handled stops the TextBox from also acting on Enter. Focus then
				// moves in tab order from whichever element currently holds keyboard focus.
				e.Handled = true;

				TraversalRequest _request = new TraversalRequest(FocusNavigationDirection.Next);
				UIElement _element = Keyboard.FocusedElement as UIElement;
				if (_element != null)
				{
					_element.MoveFocus(_request);
				}
			}
		}
	}
