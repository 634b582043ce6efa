/*
 * Represents a window template made of panels. It turns the model's panel list into
 * WindowPanelViewModel rows numbered from one, keeps the divide orientation, summarises the panel
 * sides as text, and converts back to a model with panels ordered by display index. The base
 * constructor already calls the overridden FromModel, and each constructor here calls it again, so
 * the panels are built twice before Type is set to Standard. Setting Type then resets each panel's
 * direction options.
 */
using CalvaVex.MVVM.Dialogs;
using ToastNotifications.Messages;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using ToastNotifications;
using FendeVio.CommonModels;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.BaseViewModel;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;

namespace FendeVio.UI.Main.UI.OperableWindows;

/// <summary>
/// Template made of ordered panels with a divide orientation. Its constructors force Type to Standard
/// after loading the model.
/// </summary>
public class StandardPanelWindowTemplateViewModel : OperableWindowTemplateViewModel
{
    public StandardPanelWindowTemplateViewModel(StandardPanelWindowTemplate wt) : base(wt)
    {
        FromModel(wt);
        Type = OperableWindowTemplateType.Standard;
    }

    /// <summary>
    /// Although this accepts the base model type, FromModel throws ArgumentException for anything
    /// that is not a StandardPanelWindowTemplate, and that happens already during base
    /// construction.
    /// </summary>
    public StandardPanelWindowTemplateViewModel(OperableWindowTemplate wt) : base(wt)
    {
        FromModel(wt);
        Type = OperableWindowTemplateType.Standard;
    }

    private List<DropdownItem> _typeValidOptions;

    public List<DropdownItem> TypeValidOptions
    {
        get { return _typeValidOptions; }
        set { SetProperty(ref _typeValidOptions, value); }
    }

    private ObservableCollection<WindowPanelViewModel> _windowPanels;

    public ObservableCollection<WindowPanelViewModel> WindowPanels
    {
        get { return _windowPanels; }
        set { SetProperty(ref _windowPanels, value); }
    }

    /// <summary>
    /// This is a plain auto-property, so unlike the other fields it raises no change notification
    /// when set.
    /// </summary>
    public Orientation Divide { get; set; }

    public override void FromModel(OperableWindowTemplate wt)
    {
        if (wt is not StandardPanelWindowTemplate)
        {
            throw new ArgumentException("wt is not StandardPanelWindowTemplate");
        }

        var swt = (StandardPanelWindowTemplate)wt;
        Divide = swt.Divide;
        WindowPanels = new ObservableCollection<WindowPanelViewModel>();
        foreach (var wp in swt.WindowPanels)
        {
            // Positions are one-based, so the first panel gets 1. IndexOf returns the first equal
            // entry, so duplicate entries share a number. Each panel receives the model's Type,
            // not the view model's.
            WindowPanels.Add(new WindowPanelViewModel(wp, swt.WindowPanels.IndexOf(wp) + 1, swt.Type));
        }

        // Virtual dispatch selects the most derived override here, so hung templates get arrows
        // and plain ones get triangles.
        GenerateCharacteristicsDescription();

        // This runs last so that the Type setter finds WindowPanels already built when it resets
        // panel options.
        base.FromModel(wt);
    }

    /// <summary>
    /// Example: three panels with sides Left, None and Right give "3 Panels: ◁x▷". One panel with
    /// side Top gives "Single Panel: △", and no panels give an empty string.
    /// </summary>
    public override void GenerateCharacteristicsDescription()
    {
        CharacteristicsDescription = "";
        for (var i = 0; i < WindowPanels.Count; i++)
        {
            var wp = WindowPanels[i];
            if (WindowPanels.Count > 1)
            {
                if (i == 0)
                    CharacteristicsDescription = $"{CharacteristicsDescription}{WindowPanels.Count} Panels: ";

                if (wp.Side == Side.None)
                    CharacteristicsDescription += "x";
                else if (wp.Side == Side.Left)
                    CharacteristicsDescription += "◁";
                else if (wp.Side == Side.Right)
                    CharacteristicsDescription += "▷";
                else if (wp.Side == Side.Top)
                    CharacteristicsDescription += "△";
                else if (wp.Side == Side.Bottom)
                    CharacteristicsDescription += "▽";
            }
            else if (WindowPanels.Count == 1)
            {
                CharacteristicsDescription = "Single Panel: ";
                if (wp.Side == Side.None)
                    CharacteristicsDescription += "x";
                else if (wp.Side == Side.Left)
                    CharacteristicsDescription += "◁";
                else if (wp.Side == Side.Right)
                    CharacteristicsDescription += "▷";
                else if (wp.Side == Side.Top)
                    CharacteristicsDescription += "△";
                else if (wp.Side == Side.Bottom)
                    CharacteristicsDescription += "▽";
            }
        }
    }

    /// <summary>
    /// Panels are sorted by DisplayIndex, so their order in the model follows the display order
    /// rather than their position in WindowPanels. Each call builds a new model object.
    /// </summary>
    public override OperableWindowTemplate ToModel()
    {
        var swPanelT = new StandardPanelWindowTemplate(Description)
        {
            DatasetId = DatasetId,
            Id = Id,
            Description = Description,
            ShowLabel = ShowLabel,
            Type = Type,
            DefaultProfile = DefaultProfile,
            WindowPanels = WindowPanels.OrderBy(wp => wp.DisplayIndex).Select(wp => wp.ToModel()).ToList(),
            Divide = Divide,
            WidthDeduct = WidthDeduct,
            HeightDeduct = HeightDeduct,
            LeftGlassBite = LeftGlassBite,
            RightGlassBite = RightGlassBite,
            TopGlassBite = TopGlassBite,
            BottomGlassBite = BottomGlassBite
        };

        return swPanelT;
    }
}
