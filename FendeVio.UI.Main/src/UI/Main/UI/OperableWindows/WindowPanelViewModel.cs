/*
 * Lets one window panel be edited: its opening side, its optional profile and its display
 * position, with a dropdown of directions that depends on the template type. The constructor fills
 * the dropdown for the type first and then loads the model. The options setter and the selection
 * setter call each other, and a flag set during loading stops the selection from writing back into
 * Side. The converters turn the template type and the panel count into visibility and label text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using FendeVio.CommonModels;
using FendeVio.Core.Util;
using FendeVio.Models;
using DropdownItem = FendeVio.CommonModels.DropdownItem;

namespace FendeVio.UI.Main.UI.OperableWindows
{
    public class WindowPanelViewModel : Prism.Mvvm.BindableBase
    {
        private int _displayIndex;
        public int DisplayIndex
        {
            get => _displayIndex;
            set => SetProperty(ref _displayIndex, value);
        }
        private Side _swing;
        public Side Side
        {
            get => _swing;
            set => SetProperty(ref _swing, value);
        }
        private double? _profile;
        public double? Profile
        {
            get => _profile;
            set => SetProperty(ref _profile, value);
        }
        private bool _isInitilizing;

        /// <summary>
        /// Option lists for each template type. Each instance copies the chosen list, but the
        /// DropdownItem objects in it are shared.
        /// </summary>
        private static List<DropdownItem> HingedOptions = new List<DropdownItem>()
        {
            new DropdownItem(Side.None, "Fixed"),
            new DropdownItem(Side.Left, "Left"),
            new DropdownItem(Side.Right, "Right"),
            new DropdownItem(Side.Top, "Top"),
            new DropdownItem(Side.Bottom, "Bottom"),
        };

        private static List<DropdownItem> SlidingOptions = new List<DropdownItem>()
        {
            new DropdownItem(Side.None, "Fixed"),
            new DropdownItem(Side.Left, "Left"),
            new DropdownItem(Side.Right, "Right")
        };

        private static List<DropdownItem> HungOptions = new List<DropdownItem>()
        {
            new DropdownItem(Side.None, "Fixed"),
            new DropdownItem(Side.Top, "Up"),
            new DropdownItem(Side.Bottom, "Down")
        };

        public WindowPanelViewModel(WindowPanel wp, int index, OperableWindowTemplateType type)
        {
            // This must run before FromModel, which searches PanelDirectionOptions. A type other
            // than Standard, Sliding or Hung leaves the options null, and that search then throws
            // ArgumentNullException. Filling the options here also selects an option and writes
            // its Side, which FromModel then overwrites.
            ResetPanelDirectionOptions(type);
            this.FromModel(wp);
            DisplayIndex = index;
        }

        /// <summary>
        /// Can be called again when the template type changes. If the panel's Side is not in the
        /// new list, the first option, Fixed, is selected and Side becomes None; for example, a
        /// hinged panel set to Left becomes Fixed when switched to Hung.
        /// </summary>
        public void ResetPanelDirectionOptions(OperableWindowTemplateType type)
        {
            if (type == OperableWindowTemplateType.Standard)
            {
                PanelDirectionOptions = new List<DropdownItem>(HingedOptions);
            }
            else if (type == OperableWindowTemplateType.Sliding)
            {
                PanelDirectionOptions = new List<DropdownItem>(SlidingOptions);
            }
            else if (type == OperableWindowTemplateType.Hung)
            {
                PanelDirectionOptions = new List<DropdownItem>(HungOptions);
            }
        }

        private void FromModel(WindowPanel wp)
        {
            // While this flag is set, selecting an option does not write to Side, so the model's
            // Swing is kept even when no option matches it. For example, a sliding panel loaded
            // with Top keeps Side as Top and shows no selection.
            _isInitilizing = true;
            this.Side = wp.Swing;
            this.Profile = wp.Profile;
            SelectedDirectionOption = this.PanelDirectionOptions.FirstOrDefault(x => (Side) x.Value == this.Side);
            _isInitilizing = false;
        }

        /// <summary>
        /// Only the side and profile are copied; DisplayIndex is not part of the model.
        /// </summary>
        public WindowPanel ToModel()
        {
            return new WindowPanel()
            {
                Swing = this.Side,
                Profile = this.Profile
            };
        }

        private DropdownItem _selectedDirectionOption;
        public DropdownItem SelectedDirectionOption
        {
            get => _selectedDirectionOption;
            set
            {
                SetProperty(ref _selectedDirectionOption, value);

                // A null selection leaves Side as it is.
                if (value == null) return;
                if (!_isInitilizing)
                {
                    if (value.Value is Side side)
                    {
                        Side = side;
                    }
                }
            }
        }

        private List<DropdownItem> _panelDirectionOptions;
        public List<DropdownItem> PanelDirectionOptions
        {
            get => _panelDirectionOptions;
            set
            {
                SetProperty(ref _panelDirectionOptions, value);
                // Reselects the option that matches the current Side and falls back to the first
                // option; outside loading, this can change Side.
                if (value != null)
                {
                    SelectedDirectionOption = value.FirstOrDefault(a => (Side)a.Value == this.Side);
                    if (SelectedDirectionOption == null)
                    {
                        SelectedDirectionOption = value.FirstOrDefault();
                    }
                }
            }
        }
    }

    class TypeHasPanelsConverter : IValueConverter
    {
        /// <summary>
        /// Returns Visible for Standard, Hung and Sliding and Collapsed for any other value,
        /// including null; converting back throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is OperableWindowTemplateType windowType)
            {
                if (windowType==OperableWindowTemplateType.Standard
                    || windowType==OperableWindowTemplateType.Hung
                    || windowType==OperableWindowTemplateType.Sliding)
                {
                    return System.Windows.Visibility.Visible;
                }
                 
            }
            return System.Windows.Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class TypeIsHingedAndHasMoreThanOnePanelMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// values[0] must be Standard. Any later value that is an int of 1 or less collapses, and
        /// values that are not ints are ignored. For example, [Standard, 2] is Visible, [Standard,
        /// 1] and [Sliding, 3] are Collapsed, and an empty array is Visible.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            for (var i = 0; i < values.Length; i++)
            {
                var val = values[i];
                if (i == 0)
                {
                    if (!(val is OperableWindowTemplateType windowType) || windowType != OperableWindowTemplateType.Standard)
                    {
                        return System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    if (val is int ival)
                    {
                        if (ival <= 1)
                        {
                            return System.Windows.Visibility.Collapsed;
                        }
                    }
                }
            }
            return System.Windows.Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class WindowPanelTextTypeConverter : IValueConverter
    {
        /// <summary>
        /// Standard gives "Hinge", any other template type such as Sliding or Hung gives "Slide",
        /// and a value that is not a template type falls back to "Hinge".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is OperableWindowTemplateType windowType)
            {
                if (windowType==OperableWindowTemplateType.Standard)
                {
                    return "Hinge";
                }
                return "Slide";
            }
            return "Hinge";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
