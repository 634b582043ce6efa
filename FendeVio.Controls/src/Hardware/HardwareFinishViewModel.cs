using GalaSoft.MvvmLight;
using FendeVio.Entities;

namespace FendeVio.Controls.Hardware
{
    /// <summary>
    /// Provides properties and commands for use by the <see cref="HardwareFinishesView"/> UI.
    /// </summary>
    public class HardwareFinishViewModel : ViewModelBase
    {
        private string _name;
        /// <summary>
        /// Starts at -1 so an instance built with the parameterless constructor holds no finish
        /// slot until one is assigned.
        /// </summary>
        private int _index = -1;

        /// <summary>
        /// Constructs a <see cref="HardwareFinishViewModel"/> instance.
        /// </summary>
        public HardwareFinishViewModel()
        {
        }

        /// <summary>
        /// Constructs a <see cref="HardwareFinishViewModel"/> instance from an existing <see cref="Finish"/> instance.
        /// </summary>
        public HardwareFinishViewModel(Finish finish)
        {
            // Copies the values once; later changes to the Finish are not reflected here, nor are
            // edits here written back.
            Name = finish.Name;
            Index = finish.Index;
        }

        public string Name
        {
            get { return _name; }
            set { Set(() => Name, ref _name, value);}
        }

        public int Index
        {
            get { return _index; }
            set { Set(() => Index, ref _index, value); }
        }
    }
}
