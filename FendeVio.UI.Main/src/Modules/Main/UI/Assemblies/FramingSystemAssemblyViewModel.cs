using FluentValidation;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.UI.FramingSystems;

namespace FendeVio.Modules.Main.UI.Assemblies;

/// <summary>
/// Base for every editor whose assembly belongs to a framing system; the system supplies face cover
/// and pressure plate visibility.
/// </summary>
public class FramingSystemAssemblyViewModel<T> : AssemblyViewModelBase<T>, IFramingSystemAssemblyViewModel
    where T : FramingSystemAssembly
{
    private FramingSystemViewModel _system;

    public FramingSystemAssemblyViewModel(T assembly, IValidator<T> validator, FramingSystemViewModel system,
        bool useMetricValidation, IEnumerable<Models.Part> parts)
        : base(assembly, validator, useMetricValidation, parts)
    {
        _system = system;
    }

    public double PressurePlateGapAtEnds
    {
        get => Model.PressurePlateGapAtEnds;
        set => SetModelProperty(() => Model.PressurePlateGapAtEnds, (x) => Model.PressurePlateGapAtEnds = x, value);
    }

    public double FaceCoverGapAtEnds
    {
        get => Model.FaceCoverGapAtEnds;
        set => SetModelProperty(() => Model.FaceCoverGapAtEnds, (x) => Model.FaceCoverGapAtEnds = x, value);
    }

    public double? HorizontalPressurePlateAdd
    {
        get => Model.HorizontalPressurePlateAdd;
        set => SetModelProperty(() => Model.HorizontalPressurePlateAdd, (x) => Model.HorizontalPressurePlateAdd = x, value);
    }

    public double? HorizontalFaceCoverAdd
    {
        get => Model.HorizontalFaceCoverAdd;
        set => SetModelProperty(() => Model.HorizontalFaceCoverAdd, (x) => Model.HorizontalFaceCoverAdd = x, value);
    }


    /// <summary>
    /// Null when the assembly is not horizontal, so the screen can show no value.
    /// </summary>
    public bool? SplicePressurePlateAtEverySsg
    {
        get => (Model as HorizontalAssembly)?.SplicePressurePlateAtEverySsg;
        set
        {
            if (Model is HorizontalAssembly ha)
            {
                // The setter is ignored for non-horizontal assemblies, and a cleared value is
                // stored as false.
                SetModelProperty(() => ha.SplicePressurePlateAtEverySsg, x => ha.SplicePressurePlateAtEverySsg = x, value ?? default);
            }
        }
    }
    public bool? SpliceFaceCoverAtEverySsg
    {
        get => (Model as HorizontalAssembly)?.SpliceFaceCoverAtEverySsg;
        set
        {
            if (Model is HorizontalAssembly ha)
            {
                // Same rule as the pressure plate splice: only horizontal assemblies keep it, and
                // null becomes false.
                SetModelProperty(() => ha.SpliceFaceCoverAtEverySsg, x => ha.SpliceFaceCoverAtEverySsg = x, value
                    ?? default);
            }
        }
    }

    /// <summary>
    /// Sets / gets the IsSsg flag
    /// </summary>
    public bool IsSsg
    {
        get => Model.IsSsg;
        set
        {
            // Only these six types take the flag; for any other type the set is dropped and the
            // model keeps its value. Keep this list in step with SsgVisible.
            if (Model.Type == AssemblyType.HeadSill
                || Model.Type == AssemblyType.Jamb
                || Model.Type == AssemblyType.Mullion
                || Model.Type == AssemblyType.MowStrip
                || Model.Type == AssemblyType.BlindStop
                || Model.Type == AssemblyType.Astragal)
            {
                SetModelProperty(() => Model.IsSsg, x => Model.IsSsg = x, value);

                // Structural silicone glazing clears the member type on every part. Turning the
                // flag off again does not bring the old members back.
                if (value == true)
                {
                    // Set the Member to None for each assembly part
                    foreach (AssemblyPartViewModel assemblyPartViewModel in AssemblyParts)
                    {
                        assemblyPartViewModel.Member = MemberType.None;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Determines if the assembly model is a vertical assembly
    /// </summary>
    public bool IsVerticalAssembly => this.Model is VerticalAssembly;

    /// <summary>
    /// Determines if the assembly model is a horizontal assembly
    /// </summary>
    public bool IsHorizontalAssembly => this.Model is HorizontalAssembly;

    /// <summary>
    /// Gets / sets the DefaultVerticalGlassBite.
    /// </summary>
    public double DefaultVerticalGlassBite
    {
        get => Model.DefaultVerticalGlassBite;
        set => SetModelProperty(() => Model.DefaultVerticalGlassBite, (x) => Model.DefaultVerticalGlassBite = x, value);
    }

    /// <summary>
    /// Gets / sets the DefaultHorizontalGlassBite.
    /// </summary>
    public double DefaultHorizontalGlassBite
    {
        get => Model.DefaultHorizontalGlassBite;
        set => SetModelProperty(() => Model.DefaultHorizontalGlassBite, (x) => Model.DefaultHorizontalGlassBite = x, value);
    }

    /// <summary>
    /// Gets / sets the SiliconeWidth
    /// </summary>
    public double SiliconeWidth
    {
        get => Model.SiliconeWidth;
        set => SetModelProperty(() => Model.SiliconeWidth, (x) => Model.SiliconeWidth = x, value);
    }

    /// <summary>
    /// Gets / sets the GlassBiteTop.
    /// </summary>
    public double? GlassBiteTop
    {
        // The glass bite properties read and write the daylight values on the model, not any glass
        // bite field.
        get => Model.DaylightTop;
        set => SetModelProperty(() => Model.DaylightTop, (x) => Model.DaylightTop = x, value);
    }

    /// <summary>
    /// Gets / sets the GlassBiteBottom.
    /// </summary>
    public double? GlassBiteBottom
    {
        get => Model.DaylightBottom;
        set => SetModelProperty(() => Model.DaylightBottom, (x) => Model.DaylightBottom = x, value);
    }

    /// <summary>
    /// Gets / sets the GlassBiteLeft.
    /// </summary>
    public double? GlassBiteLeft
    {
        get => Model.DaylightLeft;
        set => SetModelProperty(() => Model.DaylightLeft, (x) => Model.DaylightLeft = x, value);
    }

    /// <summary>
    /// Gets / sets the GlassBiteRight.
    /// </summary>
    public double? GlassBiteRight
    {
        get => Model.DaylightRight;
        set => SetModelProperty(() => Model.DaylightRight, (x) => Model.DaylightRight = x, value);
    }

    /// <summary>
    /// Gets / sets the Profile.
    /// </summary>
    public double Profile
    {
        get => Model.Profile;
        set => SetModelProperty(() => Model.Profile, (x) => Model.Profile = x, value);
    }

    /// <summary>
    /// Gets / sets the Reveal.
    /// </summary>
    public double? Reveal
    {
        get => Model.Reveal;
        set => SetModelProperty(() => Model.Reveal, (x) => Model.Reveal = x, value);
    }

    /// <summary>
    /// Gets / sets the DoesNotInterruptHead.
    /// </summary>
    public bool DoesNotInterruptHead
    {
        // Non-vertical assemblies read as false, and the setter does nothing for them.
        get => (Model as VerticalAssembly)?.DoesNotInterruptHead == true;
        set
        {
            if (Model is VerticalAssembly verticalAssembly)
            {
                SetModelProperty(() => verticalAssembly.DoesNotInterruptHead, x => verticalAssembly.DoesNotInterruptHead = x, value);
            }
        }
    }

    /// <summary>
    /// Gets / sets the DoesNotInterruptSill.
    /// </summary>
    public bool DoesNotInterruptSill
    {
        get => (Model as VerticalAssembly)?.DoesNotInterruptSill == true;
        set
        {
            if (Model is VerticalAssembly verticalAssembly)
            {
                SetModelProperty(() => verticalAssembly.DoesNotInterruptSill, x => verticalAssembly.DoesNotInterruptSill = x, value);
            }
        }
    }

    /// <summary>
    /// Gets / sets the System.
    /// </summary>
    public FramingSystemViewModel System
    {
        get => _system;
        set
        {
            // The dependent flags below come from the system, so they are raised again whenever it
            // is replaced.
            SetProperty(ref _system, value);
            RaisePropertyChanged(nameof(HasFaceCovers));
            RaisePropertyChanged(nameof(HasPressurePlates));
            // Raised with the system, although it depends only on the type.
            RaisePropertyChanged(nameof(SsgVisible));
        }
    }

    /// <summary>
    /// Gets if the Ssg assembly type, dependant on the type.
    /// </summary>
    public bool SsgVisible => Type == AssemblyType.MowStrip
            || Type == AssemblyType.BlindStop 
            || Type == AssemblyType.Astragal 
            || Type == AssemblyType.HeadSill
            || Type == AssemblyType.Jamb
            || Type == AssemblyType.Mullion
            ;
    /// <summary>
    /// Gets if the system has face covers.
    /// </summary>
    public bool HasFaceCovers => System?.HasFaceCovers == true;

    /// <summary>
    /// Gets if the system has pressure plates.
    /// </summary>
    public bool HasPressurePlates => System?.HasPressurePlates == true;

    public override bool IsFramingSystemAssembly => true;

    /// <summary>
    /// Only a filler assembly carries the deep flag; any other assembly reads false and ignores a set.
    /// </summary>
    public bool IsDeep
    {
        get => Model is FillerAssembly filler && filler.IsDeep;
        set
        {
            if (Model is FillerAssembly filler && filler.IsDeep != value)
            {
                filler.IsDeep = value;
                RaisePropertyChanged();
            }
        }
    }
} // End of FramingSystemAssemblyViewModel
