/*
 * Provides a settings row control holding an on/off state, a color and a line type, and computes
 * whether a spacer is needed to line up with rows that show a color or line type. Dependency
 * properties hold the values, while the control raises PropertyChanged itself for plain properties
 * derived from them. HasColorBinding and HasLineTypeBinding are sampled on Loaded, so
 * NeedsLayerSlotSpacer reflects the bindings present at that moment.
 */
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ColorPickerLib.Models;
using Prism.Mvvm;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Settings;
using Color = System.Drawing.Color;

namespace FendeVio.Modules.Main.UI.Settings;

/// <summary>
///     Interaction logic for DisplayStatesRadioButtons.xaml
/// </summary>
public partial class DisplayStatesRadioButtons : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Binds two-way by default so a click that flips IsOn reaches the bound source. IsOnChanged
    /// keeps the tooltip in step.
    /// </summary>
    public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(
        nameof(IsOn),
        typeof(bool),
        typeof(DisplayStatesRadioButtons),
        new FrameworkPropertyMetadata(
            true,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            IsOnChanged));

    /// <summary>
    /// Registers SelectedColor under a field named ColorValue. Its default is
    /// default(System.Drawing.Color), which is Color.Empty.
    /// </summary>
    public static readonly DependencyProperty ColorValue = DependencyProperty.Register(
        nameof(SelectedColor),
        typeof(Color),
        typeof(DisplayStatesRadioButtons),
        new FrameworkPropertyMetadata(default(Color)));

    public static readonly DependencyProperty SelectedLineTypeProperty = DependencyProperty.Register(
        nameof(SelectedLineType),
        typeof(CadLineType),
        typeof(DisplayStatesRadioButtons),
        new FrameworkPropertyMetadata(
            CadLineType.Continuous,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static readonly DependencyProperty AlignWithLayerCubesProperty = DependencyProperty.Register(
        nameof(AlignWithLayerCubes),
        typeof(bool),
        typeof(DisplayStatesRadioButtons),
        new FrameworkPropertyMetadata(true, AlignWithLayerCubesChanged));

    private bool _hasColorBinding;
    private bool _hasLineTypeBinding;
    private string _isOnToolTip = string.Empty;

    public DisplayStatesRadioButtons()
    {
        InitializeComponent();
        // The tooltip is set here because IsOnChanged fires only on a change, and the default
        // value of true never triggers it.
        IsOnToolTip = TooltipFor(IsOn);
        Loaded += OnLoaded;
    }

    public Color SelectedColor
    {
        get => (Color)GetValue(ColorValue);
        set => SetValue(ColorValue, value);
    }

    public bool IsOn
    {
        get => (bool)GetValue(IsOnProperty);
        set => SetValue(IsOnProperty, value);
    }

    public CadLineType SelectedLineType
    {
        get => (CadLineType)GetValue(SelectedLineTypeProperty);
        set => SetValue(SelectedLineTypeProperty, value);
    }

    /// <summary>
    ///     When true, adds a cube-width spacer for rows without a color or line type binding.
    /// </summary>
    public bool AlignWithLayerCubes
    {
        get => (bool)GetValue(AlignWithLayerCubesProperty);
        set => SetValue(AlignWithLayerCubesProperty, value);
    }

    /// <summary>
    /// Each of its three inputs raises a change for it: the two Has setters and
    /// AlignWithLayerCubesChanged.
    /// </summary>
    public bool NeedsLayerSlotSpacer => AlignWithLayerCubes && !HasColorBinding && !HasLineTypeBinding;

    public bool HasColorBinding
    {
        get => _hasColorBinding;
        private set
        {
            // Skips notification when the value is unchanged, so a repeated Loaded event raises
            // nothing.
            if (_hasColorBinding == value)
                return;
            _hasColorBinding = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(NeedsLayerSlotSpacer));
        }
    }

    public bool HasLineTypeBinding
    {
        get => _hasLineTypeBinding;
        private set
        {
            if (_hasLineTypeBinding == value)
                return;
            _hasLineTypeBinding = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(NeedsLayerSlotSpacer));
        }
    }

    public string IsOnToolTip
    {
        get => _isOnToolTip;
        private set
        {
            if (_isOnToolTip == value)
                return;
            _isOnToolTip = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // A null name becomes the empty string, which WPF treats as all properties changed.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName ?? string.Empty));
    }

    private static void IsOnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var owner = (DisplayStatesRadioButtons)d;
        owner.IsOnToolTip = TooltipFor(owner.IsOn);
    }

    private static void AlignWithLayerCubesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((DisplayStatesRadioButtons)d).OnPropertyChanged(nameof(NeedsLayerSlotSpacer));
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // IsDataBound checks for a binding expression on the property at load time only. A binding
        // attached after loading is not picked up here.
        HasColorBinding = BindingOperations.IsDataBound(this, ColorValue);
        HasLineTypeBinding = BindingOperations.IsDataBound(this, SelectedLineTypeProperty);
    }

    private static string TooltipFor(bool isOn) =>
        isOn ? "On (click to hide)" : "Off (click to show)";

    /// <summary>
    /// Setting the property runs IsOnChanged and, with the default two-way binding, updates the
    /// source.
    /// </summary>
    private void OnIsOnClick(object sender, RoutedEventArgs e) => IsOn = !IsOn;

    /// <summary>
    /// Unchecks LineTypeToggle once a line type item is clicked.
    /// </summary>
    private void OnLineTypeItemClick(object sender, MouseButtonEventArgs e) =>
        LineTypeToggle.IsChecked = false;
}
