/*
 * Wraps a four-sided QuartetValue for binding: each of Top, Right, Bottom and Left writes straight
 * into the model, then raises a change notification and passes the new value to ValidateProperty.
 * The wrapper holds no values of its own, so Model reflects every edit made through it.
 */
using Prism.Mvvm;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Common;

public class QuartetValueWrapper<T> : ValidatableBindableBase
{
    public QuartetValueWrapper(QuartetValue<T> model)
    {
        Model = model;
    }

    public QuartetValue<T> Model { get; set; }

    public T Top
    {
        get => Model.Top;
        set
        {
            Model.Top = value;
            RaisePropertyChanged();
            ValidateProperty(value);
        }
    }

    public T Right
    {
        get => Model.Right;
        set
        {
            Model.Right = value;
            RaisePropertyChanged();
            ValidateProperty(value);
        }
    }

    public T Bottom
    {
        get => Model.Bottom;
        set
        {
            Model.Bottom = value;
            RaisePropertyChanged();
            ValidateProperty(value);
        }
    }

    public T Left
    {
        get => Model.Left;
        set
        {
            Model.Left = value;
            RaisePropertyChanged();
            ValidateProperty(value);
        }
    }
}
