/*
 * Wraps a framing system assembly model for binding, passing each property straight to the model
 * and then raising change notification and running the base class validation. Several properties
 * depend on the model's runtime subtype: vertical, horizontal and receptor models expose extra
 * fields, and other models read fixed defaults or ignore writes. The System wrapper decides
 * whether face covers and pressure plates are shown, so its setter also refreshes those flags. The
 * IDataErrorInfo indexer runs a second, separate check that bounds SiliconeWidth by Profile and
 * keeps the latest message in Error.
 */
using FramingSystemComponent = FendeVio.Models.Assemblies.FramingSystemAssembly;
using System;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Modules.Main.UI.FramingSystems;

namespace FendeVio.Modules.Main.UI.Assemblies
{
    /// <summary>
    /// Framing system assembly screen model. Only SiliconeWidth has IDataErrorInfo checks, tested
    /// against Profile.
    /// </summary>
    public class FramingSystemComponentViewModel : AssemblyViewModelBase, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Starts as null and is assigned only through the System setter, so the flags derived from
        /// it read false until a wrapper is supplied.
        /// </summary>
        private FramingSystemWrapper _system;
        /// <summary>
        /// Holds the message from the most recent indexer call; it is also writable through Error
        /// and is replaced on the next indexer call.
        /// </summary>
        private string _error;

        /// <summary>
        /// Starts from a new empty FramingSystemComponent, so every cast to that type in the
        /// properties below succeeds.
        /// </summary>
        public FramingSystemComponentViewModel()
            : base(new FramingSystemComponent())
        {
        }

        /// <summary>
        /// The parameter type ensures the wrapped model is a FramingSystemComponent, which the
        /// casts in the properties below require.
        /// </summary>
        public FramingSystemComponentViewModel(FramingSystemComponent assembly)
            : base(assembly)
        {
        }

        public double PressurePlateGapAtEnds
        {
            get
            {
                // Each getter casts and reads the model on every call, so this class caches no
                // copy and always shows the model's current value.
                return ((FramingSystemComponent)this.Model).PressurePlateGapAtEnds;
            }
            set
            {
                ((FramingSystemComponent)this.Model).PressurePlateGapAtEnds = value;
                // The model is written first, so listeners and the validation below both see the
                // new value.
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(PressurePlateGapAtEnds), value);
            }
        }

        public double FaceCoverGapAtEnds
        {
            get
            {
                return ((FramingSystemComponent)this.Model).FaceCoverGapAtEnds;
            }
            set
            {
                ((FramingSystemComponent)this.Model).FaceCoverGapAtEnds = value;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(FaceCoverGapAtEnds), value);
            }
        }

        /// <summary>
        /// Null for any model that is not horizontal, so bindings can tell that the option does not
        /// apply.
        /// </summary>
        public bool? SplicePressurePlateAtEverySsg
        {
            get
            {
                // The as cast yields null for non-horizontal models, and the ?. operator then
                // turns the result into a null bool.
                var horizontalAssembly = this.Model as HorizontalAssembly;
                return horizontalAssembly?.SplicePressurePlateAtEverySsg;
            }
            set
            {
                ((HorizontalAssembly)this.Model).SplicePressurePlateAtEverySsg = value ?? false;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(SplicePressurePlateAtEverySsg), value);
            }
        }

        public String DetailLabel
        {
            get
            {
                return ((FramingSystemComponent)this.Model).DetailLabel;
            }
            set
            {
                ((FramingSystemComponent)this.Model).DetailLabel = value;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(DetailLabel), value);
            }
        }

        public bool IsSsg
        {
            get
            {
                return ((FramingSystemComponent)this.Model).IsSsg;
            }
            set
            {
                // Only vertical and horizontal assemblies take the SSG flag; for other types the
                // set does nothing and raises no change.
                if (this.Model.Type == AssemblyType.vertical ||
                    this.Model.Type == AssemblyType.horizontal)
                {
                    ((FramingSystemComponent)this.Model).IsSsg = value;

                    // Turning SSG on sets every part to noSealant. Turning it off leaves the
                    // parts' member types as they are.
                    if (value)
                    {
                        foreach (var assemblyPart in this.AssemblyParts)
                        {
                            assemblyPart.Member = MemberType.noSealant;
                        }
                    }
                    this.RaisePropertyChanged();
                    this.ValidateProperty(nameof(IsSsg), value);
                }
            }
        }

        public bool IsVerticalAssembly
        {
            get
            {
                // Tests the runtime type of Model, whereas IsSsg and SsgVisible test the Type
                // value; the two are read separately.
                return this.Model is VerticalAssembly;
            }
        }

        public bool IsHorizontalAssembly
        {
            get
            {
                return this.Model is HorizontalAssembly;
            }
        }

        public double DefaultVerticalGlassBite
        {
            get
            {
                // This and DefaultHorizontalGlassBite pass straight through to the model, with no
                // bounds checked here.
                return ((FramingSystemComponent)this.Model).DefaultVerticalGlassBite;
            }
            set
            {
                ((FramingSystemComponent)this.Model).DefaultVerticalGlassBite = value;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(DefaultVerticalGlassBite), value);
            }
        }

        public double DefaultHorizontalGlassBite
        {
            get
            {
                return ((FramingSystemComponent)this.Model).DefaultHorizontalGlassBite;
            }
            set
            {
                ((FramingSystemComponent)this.Model).DefaultHorizontalGlassBite = value;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(DefaultHorizontalGlassBite), value);
            }
        }

        public double SiliconeWidth
        {
            get
            {
                return ((FramingSystemComponent)this.Model).SiliconeWidth;
            }
            set
            {
                ((FramingSystemComponent)this.Model).SiliconeWidth = value;
                this.RaisePropertyChanged();
                // This runs only the base validation; the Profile bound on SiliconeWidth is
                // checked in the indexer when the binding queries it.
                this.ValidateProperty(nameof(SiliconeWidth), value);
            }
        }

        /// <summary>
        /// The GlassBite names map to the model's Daylight properties on each side; the view binds
        /// to these names.
        /// </summary>
        public double? GlassBiteTop
        {
            get
            {
                // The model's nullable value passes through unchanged, so a null here means the
                // model holds no value for that side.
                return ((FramingSystemComponent)this.Model).DaylightTop;
            }
            set
            {
                ((FramingSystemComponent)this.Model).DaylightTop = value;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(GlassBiteTop), value);
            }
        }

        public double? GlassBiteBottom
        {
            get
            {
                return ((FramingSystemComponent)this.Model).DaylightBottom;
            }
            set
            {
                ((FramingSystemComponent)this.Model).DaylightBottom = value;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(GlassBiteBottom), value);
            }
        }

        public double? GlassBiteLeft
        {
            get
            {
                return ((FramingSystemComponent)this.Model).DaylightLeft;
            }
            set
            {
                ((FramingSystemComponent)this.Model).DaylightLeft = value;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(GlassBiteLeft), value);
            }
        }

        public double? GlassBiteRight
        {
            get
            {
                return ((FramingSystemComponent)this.Model).DaylightRight;
            }
            set
            {
                ((FramingSystemComponent)this.Model).DaylightRight = value;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(GlassBiteRight), value);
            }
        }

        public double Profile
        {
            get
            {
                return ((FramingSystemComponent)this.Model).Profile;
            }
            set
            {
                ((FramingSystemComponent)this.Model).Profile = value;
                this.RaisePropertyChanged();
                // Profile is the upper bound for SiliconeWidth in the indexer, but only Profile
                // itself is raised here.
                this.ValidateProperty(nameof(Profile), value);
            }
        }

        public double? Reveal
        {
            get
            {
                return ((FramingSystemComponent)this.Model).Reveal;
            }
            set
            {
                ((FramingSystemComponent)this.Model).Reveal = value;
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(Reveal), value);
            }
        }

        public double? VerticalTrim
        {
            get
            {
                // Only receptor assemblies have a vertical trim; other models read as 0, and a set
                // only raises the events.
                var receptorAssembly = this.Model as ReceptorAssembly;
                // A receptor with a null trim still reads as null; only non-receptor models are
                // turned into 0.
                if (receptorAssembly != null)
                {
                    return receptorAssembly.VerticalTrim;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                var receptorAssembly = this.Model as ReceptorAssembly;
                if (receptorAssembly != null)
                {
                    receptorAssembly.VerticalTrim = value;
                }
                // Raised even when nothing was written, so bound controls re-read and show the 0
                // the getter returns for non-receptor models.
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(VerticalTrim), value);
            }
        }

        public bool DoesNotInterruptHead
        {
            get
            {
                // Models that are not vertical read as false, and a set on them is dropped.
                var verticalAssembly = this.Model as VerticalAssembly;
                // The && stops before the property read when the model is not vertical, so the
                // getter never throws on other models.
                return verticalAssembly != null && verticalAssembly.DoesNotInterruptHead;
            }
            set
            {
                var verticalAssembly = this.Model as VerticalAssembly;
                if (verticalAssembly != null)
                {
                    verticalAssembly.DoesNotInterruptHead = value;
                }
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(DoesNotInterruptHead), value);
            }
        }

        public bool DoesNotInterruptSill
        {
            get
            {
                var verticalAssembly = this.Model as VerticalAssembly;
                // Follows the same rule as DoesNotInterruptHead: false for non-vertical models,
                // and writes apply only to vertical ones.
                return verticalAssembly != null && verticalAssembly.DoesNotInterruptSill;
            }
            set
            {
                var verticalAssembly = this.Model as VerticalAssembly;
                if (verticalAssembly != null)
                {
                    verticalAssembly.DoesNotInterruptSill = value;
                }
                this.RaisePropertyChanged();
                this.ValidateProperty(nameof(DoesNotInterruptSill), value);
            }
        }

        public FramingSystemWrapper System
        {
            get { return this._system; }
            // The face cover, pressure plate and SSG visibility come from the system or type, so
            // they are raised along with it.
            set
            {
                // SetProperty comes from the base class; the three raises below follow it on every
                // set, because those flags read the System value just stored.
                this.SetProperty(ref this._system, value);
                this.RaisePropertyChanged(nameof(this.HasFaceCovers));
                this.RaisePropertyChanged(nameof(this.HasPressurePlates));
                // SsgVisible depends on Type rather than on System, but it is raised here as well,
                // so the view rechecks it whenever the system changes.
                this.RaisePropertyChanged(nameof(this.SsgVisible));
            }
        }

        public bool SsgVisible
        {
            get
            {
                // SSG options appear only for horizontal assemblies, matching the setter that
                // needs a horizontal model.
                return this.Type == AssemblyType.horizontal;
            }
        }

        public bool HasFaceCovers
        {
            get
            {
                // No system yet means no face covers or pressure plates are shown.
                return System?.HasFaceCovers ?? false;
            }
        }

        public bool HasPressurePlates
        {
            get
            {
                return System?.HasPressurePlates ?? false;
            }
        }

        /// <summary>
        /// WPF calls this for each bound column; any other column clears the stored error and
        /// passes.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                // The column name must match the property name exactly, so every other column
                // skips the width check.
                if (columnName == nameof(SiliconeWidth))
                {
                    string error2 = ValidateSiliconWidth();
                    if (!string.IsNullOrEmpty(error2))
                    {
                        // Keeps the last message in Error, which holds only the result of the most
                        // recent column checked.
                        _error = error2;
                        return error2;
                    }
                }
                // Reached both for other columns and when the width passes, so Error goes back to
                // null in either case.
                _error = null;
                return null;
            }
        }

        private string ValidateSiliconWidth()
        {
            // Width must be strictly between 0 and Profile; with Profile 2.5, 0.5 passes while 0
            // and 2.5 fail.
            if (SiliconeWidth <= 0 || SiliconeWidth >= Profile)
            {
                // With Profile 2.5, a width of -1 or of 3 returns this message, the same as 0 and
                // 2.5.
                return "Silicon width must be bigger than 0\" and smaller than profile width";
            }
            // The indexer treats this empty string as no error through IsNullOrEmpty and stores
            // null rather than the empty string.
            return string.Empty;
        }

        public string Error
        {
            // Returns only the result of the most recent indexer call, not a summary of every
            // column.
            get { return _error; }
            set { this._error = value; }
        }
    }
}
