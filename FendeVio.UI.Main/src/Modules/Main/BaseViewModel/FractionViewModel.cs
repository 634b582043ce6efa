/*
 * Exposes whether numbers show as fractions to derived view models. The initial value comes from
 * the local "fractionSetting" setting, which defaults to "Fraction". After that, each
 * FractionDecimalChangedEvent published through the event aggregator overwrites it.
 */
using Prism.Events;
using Prism.Mvvm;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor;

namespace FendeVio.Modules.Main.BaseViewModel;

/// <summary>
/// Base view model used for exposing IsFraction to derived view models
/// </summary>
public class FractionViewModel : BindableBase
{
    public readonly ILocalUserSettingsService localUserSettingsService;
    private readonly IEventAggregator eventAggregator;

    public FractionViewModel(ILocalUserSettingsService localUserSettingsService, IEventAggregator eventAggregator)
    {
        this.localUserSettingsService = localUserSettingsService;
        this.eventAggregator = eventAggregator;

        // True only when the stored value is exactly "Fraction", so any other stored string
        // selects decimal display.
        IsFraction = (string)this.localUserSettingsService.LoadLocalSetting("fractionSetting", "Fraction") == "Fraction";
        this.eventAggregator.GetEvent<FractionDecimalChangedEvent>().Subscribe(IsFractionHandler);
    }
    
    private bool _isFraction;
    public bool IsFraction
    {
        get => _isFraction;
        set => SetProperty(ref _isFraction, value);
    }

    /// <summary>
    /// SetProperty raises PropertyChanged only when the published value differs from the current
    /// one.
    /// </summary>
    private void IsFractionHandler(bool value)
    {
        IsFraction = value;
    }

}
