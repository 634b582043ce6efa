/*
 * A bindable name and value pair with watermark text; each setter stores the value and calls
 * RaisePropertyChanged for that property on every set, even when the new value equals the old one.
 */
using Prism.Mvvm;

namespace FendeVio.Modules.Main.UI.ShopDrawings
{
    public class JobAttributesWrapper : ValidatableBindableBase
    {
        string _name;
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        string _value;
        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        string _waterMark;
        public string WaterMark
        {
            get => _waterMark;
            set
            {
                _waterMark = value;
                RaisePropertyChanged(nameof(WaterMark));
            }
        }
    }
}
