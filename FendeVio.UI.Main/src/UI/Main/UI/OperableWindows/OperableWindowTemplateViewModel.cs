/*
 * Holds the editable fields shared by every window template view model, raising change
 * notifications through SetProperty. Conversion back to a model and the panel summary text are
 * left to subclasses. The constructor copies the model in through the virtual FromModel, so a
 * subclass override runs before that subclass's own constructor body. Assigning Type keeps the
 * displayed type name in step and, on panel templates, resets each panel's direction options.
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
using System.Windows;
using System.Windows.Controls;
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

public abstract class OperableWindowTemplateViewModel : ValidatableBindableBase
{
    public abstract OperableWindowTemplate ToModel();

    public abstract void GenerateCharacteristicsDescription();

    /// <summary>
    /// FromModel runs first and sets Type, whose setter fills the type name for Standard, Hung and
    /// Sliding. The null check therefore applies only to other Type values, which fall back to the
    /// text "Standard" rather than "Hinged".
    /// </summary>
    public OperableWindowTemplateViewModel(OperableWindowTemplate wt)
    {
        FromModel(wt);
        DefaultProfile = wt.DefaultProfile;
        if (OperableWindowTemplateTypeName == null)
            OperableWindowTemplateTypeName = OperableWindowTemplateType.Standard.ToString();
    }

    private string _datasetId;

    public string DatasetId
    {
        get { return _datasetId; }
        set { SetProperty(ref _datasetId, value); }
    }

    private string _id;

    public string Id
    {
        get { return _id; }
        set { SetProperty(ref _id, value); }
    }

    private string _description;

    public string Description
    {
        get { return _description; }
        set { SetProperty(ref _description, value); }
    }

    private string _showLabel;

    public string ShowLabel
    {
        get { return _showLabel; }
        set { SetProperty(ref _showLabel, value); }
    }

    private double _defaultProfile;

    /// <summary>
    /// DataAnnotations validation treats values outside 0 to 10, inclusive, as invalid. The setter
    /// itself still stores any value.
    /// </summary>
    [Range(0, 10)]
    public double DefaultProfile
    {
        get { return _defaultProfile; }
        set { SetProperty(ref _defaultProfile, value); }
    }

    private string _operableWindowTemplateTypeName;

    public string OperableWindowTemplateTypeName
    {
        get { return _operableWindowTemplateTypeName; }
        set { SetProperty(ref _operableWindowTemplateTypeName, value); }
    }

    private double _leftGlassBite;

    public double LeftGlassBite
    {
        get { return _leftGlassBite; }
        set { SetProperty(ref _leftGlassBite, value); }
    }

    private double _rightGlassBite;

    public double RightGlassBite
    {
        get { return _rightGlassBite; }
        set { SetProperty(ref _rightGlassBite, value); }
    }

    private double _bottomGlassBite;

    public double BottomGlassBite
    {
        get { return _bottomGlassBite; }
        set { SetProperty(ref _bottomGlassBite, value); }
    }

    private double _topGlassBite;

    public double TopGlassBite
    {
        get { return _topGlassBite; }
        set { SetProperty(ref _topGlassBite, value); }
    }


    private OperableWindowTemplateType _type;

    public OperableWindowTemplateType Type
    {
        get { return _type; }
        set
        {
            // Setting Type also sets the display name: Standard is shown as "Hinged". Values not
            // listed here leave the previous name unchanged.
            SetProperty(ref _type, value);
            if (Type == OperableWindowTemplateType.Standard)
            {
                OperableWindowTemplateTypeName = "Hinged";
            }
            else if (Type == OperableWindowTemplateType.Hung)
            {
                OperableWindowTemplateTypeName = "Hung";
            }
            else if (Type == OperableWindowTemplateType.Sliding)
            {
                OperableWindowTemplateTypeName = "Sliding";
            }

            // This runs after SetProperty whether or not the value changed, so assigning the same
            // Type again still resets the panels. WindowPanels is already built at this point
            // during panel-template construction, because that FromModel creates the panels before
            // calling the base FromModel that sets Type.
            if (this is StandardPanelWindowTemplateViewModel ptemp)
            {
                foreach (var panel in ptemp.WindowPanels)
                {
                    panel.ResetPanelDirectionOptions(Type);
                }
            }
        }
    }

    private string _characteristicsDescription;

    /// <summary>
    /// Filled by GenerateCharacteristicsDescription from the sides of the panels, e.g. "2 Panels:
    /// ◁▷".
    /// </summary>
    public string CharacteristicsDescription
    {
        get { return _characteristicsDescription; }
        set { SetProperty(ref _characteristicsDescription, value); }
    }

    private double _heightDeduct;

    public double HeightDeduct
    {
        get { return _heightDeduct; }
        set { SetProperty(ref _heightDeduct, value); }
    }

    private double _widthDeduct;

    public double WidthDeduct
    {
        get { return _widthDeduct; }
        set { SetProperty(ref _widthDeduct, value); }
    }

    /// <summary>
    /// _datasetId is written to the field directly, so no change notification is raised for
    /// DatasetId. Overrides must build any state that the Type setter reads, such as panels, before
    /// calling this method.
    /// </summary>
    public virtual void FromModel(OperableWindowTemplate wt)
    {
        Id = wt.Id;
        Description = wt.Description;
        ShowLabel = wt.ShowLabel;
        Type = wt.Type;
        _datasetId = wt.DatasetId;
        DefaultProfile = wt.DefaultProfile;
        HeightDeduct = wt.HeightDeduct;
        WidthDeduct = wt.WidthDeduct;
        LeftGlassBite = wt.LeftGlassBite;
        RightGlassBite = wt.RightGlassBite;
        TopGlassBite = wt.TopGlassBite;
        BottomGlassBite = wt.BottomGlassBite;
    }
}
