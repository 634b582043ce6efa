/*
 * Offers a choice among three elevation types and keeps a bindable SelectedElevationType
 * dependency property in step with three boolean properties, one per type. A checked radio
 * button's Tag sets the dependency property; its change callback then clears all three booleans
 * and sets the one matching the new type, raising PropertyChanged through the control's own
 * INotifyPropertyChanged for each. A value set by a binding takes the same callback path, so
 * either direction ends with at most one boolean true.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Models = FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Elevations
{
    /// <summary>
    /// Interaction logic for ElevationTypeRadioButtons.xaml
    /// </summary>
    public partial class ElevationTypeRadioButtons : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to Standard; the callback runs only when the value actually changes, so the
        /// default itself never reaches DisplayStateChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedElevationTypeProperty =
            DependencyProperty.Register(
                nameof(SelectedElevationType),
                typeof(Models.ElevationTypesEnum),
                typeof(ElevationTypeRadioButtons),
                new FrameworkPropertyMetadata(
                    Models.ElevationTypesEnum.Standard,
                    DisplayStateChanged));

        /// <summary>
        /// Starts true to match the Standard default, which the change callback never announces.
        /// </summary>
        private bool _standard = true;
        private bool _punchedOpening;
        private bool _punchedOpeningWithTransom;

        public ElevationTypeRadioButtons()
        {
            InitializeComponent();
        }

        public Models.ElevationTypesEnum SelectedElevationType
        {
            get => (Models.ElevationTypesEnum)GetValue(SelectedElevationTypeProperty);
            set => SetValue(SelectedElevationTypeProperty, value);
        }

        public bool Standard
        {
            get { return _standard; }
            set
            {
                _standard = value;
                OnPropertyChanged();
            }
        }
        public bool PunchedOpening
        {
            get { return _punchedOpening; }
            set
            {
                _punchedOpening = value;
                OnPropertyChanged();
            }
        }

        public bool PunchedOpeningWithTransom
        {
            get { return _punchedOpeningWithTransom; }
            set
            {
                _punchedOpeningWithTransom = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The three checks are independent; a type outside the three known values leaves all
        /// booleans false.
        /// </summary>
        private static void DisplayStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because only ElevationTypeRadioButtons registers this property with
            // this callback.
            var control = (ElevationTypeRadioButtons)d;

            // Reset all to false first
            control.Standard = false;
            control.PunchedOpening = false;
            control.PunchedOpeningWithTransom = false;

            // Set the appropriate one to true
            if (control.SelectedElevationType == Models.ElevationTypesEnum.Standard)
            {
                control.Standard = true;
            }
            if (control.SelectedElevationType == Models.ElevationTypesEnum.PunchedOpening)
            {
                control.PunchedOpening = true;
            }
            if (control.SelectedElevationType == Models.ElevationTypesEnum.PunchedOpeningWithTransom)
            {
                control.PunchedOpeningWithTransom = true;
            }
        }

        /// <summary>
        /// Maps the sender's Tag text to a type: "0" Standard, "1" PunchedOpening, "2"
        /// PunchedOpeningWithTransom; other numbers change nothing. A missing or non-numeric Tag,
        /// or a sender that is not a RadRadioButton, throws inside the try and is swallowed,
        /// leaving the selection as it was.
        /// </summary>
        private void RadRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                var radioButton = (Telerik.Windows.Controls.RadRadioButton)sender;
                var value = int.Parse((string)radioButton.Tag);

                if (value == 0)
                {
                    SelectedElevationType = Models.ElevationTypesEnum.Standard;
                }
                if (value == 1)
                {
                    SelectedElevationType = Models.ElevationTypesEnum.PunchedOpening;
                }
                if(value == 2)
                {
                    SelectedElevationType = Models.ElevationTypesEnum.PunchedOpeningWithTransom;
                }

            }
            catch (Exception)
            {
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so each boolean setter announces
        /// itself.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
