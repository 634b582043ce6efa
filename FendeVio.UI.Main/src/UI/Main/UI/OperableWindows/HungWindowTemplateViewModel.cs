/*
 * Builds the hung form of a panel window template view model on top of the standard panel view
 * model, and turns it back into a HungWindowTemplate model. Construction runs the whole base chain
 * first, which loads the fields and panels and forces Type to Standard, so the Hung settings
 * assigned here overwrite those. The summary text marks each panel's side with arrow glyphs.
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
/// Hung variant of the panel template. It always divides vertically and has Type Hung, set after the base
/// constructor has forced Standard.
/// </summary>
public class HungWindowTemplateViewModel : StandardPanelWindowTemplateViewModel
{
    /// <summary>
    /// Base construction loads the model through StandardPanelWindowTemplateViewModel.FromModel and
    /// sets Type to Standard. Assigning Type afterwards sets the display name to "Hung" and resets
    /// every panel's direction options for Hung.
    /// </summary>
    public HungWindowTemplateViewModel(HungWindowTemplate wt) : base(wt)
    {
        Divide = Orientation.Vertical;
        Type = OperableWindowTemplateType.Hung;
    }

    /// <summary>
    /// Although this accepts any OperableWindowTemplate, the base FromModel throws
    /// ArgumentException during base construction unless wt is a StandardPanelWindowTemplate.
    /// </summary>
    public HungWindowTemplateViewModel(OperableWindowTemplate wt) : base(wt)
    {
        Divide = Orientation.Vertical;
        Type = OperableWindowTemplateType.Hung;
    }

    /// <summary>
    /// Panels are written in DisplayIndex order rather than collection order, so a reordering made
    /// in the UI reaches the model.
    /// </summary>
    public override OperableWindowTemplate ToModel()
    {
        var hwPanelT = new HungWindowTemplate(Description)
        {
            DatasetId = DatasetId,
            Id = Id,
            Description = Description,
            ShowLabel = ShowLabel,
            Type = Type,
            DefaultProfile = DefaultProfile,
            WidthDeduct = WidthDeduct,
            HeightDeduct = HeightDeduct,
            Divide = Divide,
            WindowPanels = WindowPanels.OrderBy(wp => wp.DisplayIndex).Select(wp => wp.ToModel()).ToList(),
            LeftGlassBite = LeftGlassBite,
            RightGlassBite = RightGlassBite,
            TopGlassBite = TopGlassBite,
            BottomGlassBite = BottomGlassBite
        };

        return hwPanelT;
    }

    /// <summary>
    /// The base FromModel calls this override while the object is being constructed, so hung
    /// templates get arrow glyphs. Example: panels with sides Left and Right give "2 Panels: ←→",
    /// and one panel with side None gives "Single Panel: x". No panels leave an empty string, and a
    /// side outside the five listed adds nothing.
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
                    CharacteristicsDescription += "←";
                else if (wp.Side == Side.Right)
                    CharacteristicsDescription += "→";
                else if (wp.Side == Side.Top)
                    CharacteristicsDescription += "↑";
                else if (wp.Side == Side.Bottom)
                    CharacteristicsDescription += "↓";
            }
            else if (WindowPanels.Count == 1)
            {
                // With a single panel the loop runs once, so the text is replaced rather than
                // appended to.
                CharacteristicsDescription = "Single Panel: ";
                if (wp.Side == Side.None)
                    CharacteristicsDescription += "x";
                else if (wp.Side == Side.Left)
                    CharacteristicsDescription += "←";
                else if (wp.Side == Side.Right)
                    CharacteristicsDescription += "→";
                else if (wp.Side == Side.Top)
                    CharacteristicsDescription += "↑";
                else if (wp.Side == Side.Bottom)
                    CharacteristicsDescription += "↓";
            }
        }
    }
}
