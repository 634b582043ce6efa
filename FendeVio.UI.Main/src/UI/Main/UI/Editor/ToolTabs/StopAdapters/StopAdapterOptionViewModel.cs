/*
 * Wraps a StopAdapterOption for editing: the constructor picks the assembly list from the framing
 * system by adapter type, FromModel loads the model and infers a side-selection mode, and ToModel
 * builds a new model back. The four side ids are the stored state, while the All, Vertical and
 * Horizontal ids and the mode are view-side selectors that fan values out to the sides. Every
 * cascading setter shares the _isUpdating flag, so only the first setter in a chain pushes values
 * and the setters it calls just store theirs. Two checkbox properties map onto ContinuousType as a
 * pair of radio buttons.
 */
using Prism.Events;
using Prism.Mvvm;
using CalvaVex.MVVM.Dialogs;
using System.Collections.ObjectModel;
using System.Linq;
using FendeVio.Core.Extensions;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.FramingSystems;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.StopAdapters
{
    /// <summary>
    /// Edits one stop adapter option, keeping the four side assemblies in step with the grouped
    /// All, Vertical and Horizontal selectors.
    /// </summary>
    public class StopAdapterOptionViewModel : ValidatableBindableBase
    {
        private string _id;
        private string _name;
        private string _leftAssemblyId;
        private string _rightAssemblyId;
        /// <summary>
        /// Guards the setters from feeding back into each other: while true, changing one selector
        /// does not push values to the others.
        /// </summary>
        private bool _isUpdating;
        private string _topAssemblyId;
        private string _bottomAssemblyId;
        private bool _applyToAllRegularOpenings;
        private bool _applyToAllOperableWindowOpenings;
        private ContinuousType _continuousType;
        private StopAdapterType _stopAdapterType;
        private SAOSideSelectionEnum _sideSelectionOption;
        /// <summary>
        /// ToModel never reads these three selectors or the mode; FromModel rebuilds them from the
        /// four sides each time it runs.
        /// </summary>
        private string _allAssembliesId;
        private string _verticalAssembliesId;
        private string _horizontalAssembliesId;
        private ObservableCollection<IFramingSystemAssemblyViewModel> _stopAdapterAssemblyOptions;

        /// <summary>
        /// Both arguments must be non-null, because sao.StopAdapterType and the assembly lists on
        /// fs are read first.
        /// </summary>
        public StopAdapterOptionViewModel(StopAdapterOption sao, FramingSystemViewModel fs)
        {
            FramingSystem = fs;

            if (sao.StopAdapterType == StopAdapterType.OperableWindowAdapter)
            {
                // The option list must be chosen before FromModel, which resolves the stored ids
                // against it.
                StopAdapterAssemblyOptions = FramingSystem.OperableWindowAdapterAssemblies;
            }
            else
            {
                StopAdapterAssemblyOptions = FramingSystem.StopAssemblies;
            }

            FromModel(sao);
        }

        private void FromModel(StopAdapterOption sao)
        {
            Id = sao.Id;
            Name = sao.Name;
            // Ids not found among the available assemblies become null, so stale ids from the
            // model are dropped.
            LeftAssemblyId = StopAdapterAssemblyOptions.FirstOrDefault(a => a.Id == sao.LeftAssemblyId)?.Id;
            RightAssemblyId = StopAdapterAssemblyOptions.FirstOrDefault(a => a.Id == sao.RightAssemblyId)?.Id;
            TopAssemblyId = StopAdapterAssemblyOptions.FirstOrDefault(a => a.Id == sao.TopAssemblyId)?.Id;
            BottomAssemblyId = StopAdapterAssemblyOptions.FirstOrDefault(a => a.Id == sao.BottomAssemblyId)?.Id;
            ApplyToAllRegularOpenings = sao.ApplyToAllRegularOpenings;
            ApplyToAllOperableWindowOpenings = sao.ApplyToAllOperableWindowOpenings;
            ContinuousType = sao.ContinuousType;
            // Only the constructor chooses the option list from the adapter type, so changing
            // StopAdapterType afterwards does not swap the assemblies offered.
            StopAdapterType = sao.StopAdapterType;

            // Set after the side ids are loaded, so the setters above still copied Left into
            // Vertical and Top into Horizontal; now the grouping is worked out without overwriting
            // sides.
            _isUpdating = true;

            // With all four sides equal, even all null, the mode is AllAssemblies; for example
            // Top, Left, Right and Bottom all equal to "A" gives All, Vertical and Horizontal of
            // "A".
            if (TopAssemblyId == LeftAssemblyId && LeftAssemblyId == RightAssemblyId && RightAssemblyId == BottomAssemblyId)
            {
                SideSelectionOption = SAOSideSelectionEnum.AllSides;
                AllAssembliesId = TopAssemblyId;
                VerticalAssembliesId = TopAssemblyId;
                HorizontalAssembliesId = TopAssemblyId;
            }
            else if (TopAssemblyId == BottomAssemblyId && LeftAssemblyId == RightAssemblyId)
            {
                // For example, Top and Bottom "H" with Left and Right "V" land here, giving
                // Vertical "V" and Horizontal "H", and AllAssembliesId keeps its earlier value.
                SideSelectionOption = SAOSideSelectionEnum.HorizontalsandVerticals;
                VerticalAssembliesId = LeftAssemblyId;
                HorizontalAssembliesId = TopAssemblyId;
            }
            else
            {
                // Mixed sides, such as Left "A" and Right "B", land here, and the grouped
                // selectors keep the Left and Top values copied while loading.
                SideSelectionOption = SAOSideSelectionEnum.EachSide;
            }

            _isUpdating = false;
        }

        /// <summary>
        /// Only the side ids, the two apply flags, the continuous type, the adapter type, the name
        /// and the id reach the new model; FromModel restores the mode from the sides on the next
        /// load.
        /// </summary>
        public StopAdapterOption ToModel()
        {
            return new StopAdapterOption(Name, LeftAssemblyId, RightAssemblyId, TopAssemblyId, BottomAssemblyId, ContinuousType, StopAdapterType, Id)
            {
                ApplyToAllOperableWindowOpenings = ApplyToAllOperableWindowOpenings,
                ApplyToAllRegularOpenings = ApplyToAllRegularOpenings

            };
        }

        public string Id
        {
            get { return _id; }
            set { base.SetProperty(ref _id, value); }
        }

        public string Name
        {
            get { return _name; }
            set { base.SetProperty(ref _name, value); }
        }

        public string LeftAssemblyId
        {
            get { return _leftAssemblyId; }
            set
            {
                base.SetProperty(ref _leftAssemblyId, value);

                // Picking the left side alone also moves the Vertical selector, but not Right,
                // because the flag blocks the cascade.
                if (!_isUpdating)
                {
                    _isUpdating = true;
                    VerticalAssembliesId = value;

                    _isUpdating = false;
                }
            }
        }


        public string RightAssemblyId
        {
            get { return _rightAssemblyId; }
            set { base.SetProperty(ref _rightAssemblyId, value); }
        }

        public string TopAssemblyId
        {
            get { return _topAssemblyId; }
            set
            {
                base.SetProperty(ref _topAssemblyId, value);

                if (!_isUpdating)
                {
                    _isUpdating = true;

                    HorizontalAssembliesId = value;

                    _isUpdating = false;
                }
            }
        }

        public string BottomAssemblyId
        {
            get { return _bottomAssemblyId; }
            set { base.SetProperty(ref _bottomAssemblyId, value); }
        }

        public bool ApplyToAllRegularOpenings
        {
            get { return _applyToAllRegularOpenings; }
            set { base.SetProperty(ref _applyToAllRegularOpenings, value); }
        }

        public bool ApplyToAllOperableWindowOpenings
        {
            get { return _applyToAllOperableWindowOpenings; }
            set { base.SetProperty(ref _applyToAllOperableWindowOpenings, value); }
        }

        public ContinuousType ContinuousType
        {
            get { return _continuousType; }
            set { base.SetProperty(ref _continuousType, value); }
        }

        public StopAdapterType StopAdapterType
        {
            get => _stopAdapterType;
            set { base.SetProperty(ref _stopAdapterType, value); }
        }

        public SAOSideSelectionEnum SideSelectionOption
        {
            get => _sideSelectionOption;
            set
            {
                // The cascade below runs even when the mode is unchanged, because the result of
                // SetProperty is not checked, so choosing the same mode again copies the sides
                // again.
                base.SetProperty(ref _sideSelectionOption, value);

                if (!_isUpdating)
                {
                    _isUpdating = true;


                    // Switching mode copies Left, and Top for horizontals, onto the other sides;
                    // IndividualSides changes nothing.
                    if (value == SAOSideSelectionEnum.AllSides)
                    {
                        // Left is the source for every id, so Left "A" with Top "B" turns all six
                        // ids into "A"; the flag keeps the side setters from pushing back into the
                        // selectors.
                        RightAssemblyId = LeftAssemblyId;
                        TopAssemblyId = LeftAssemblyId;
                        BottomAssemblyId = LeftAssemblyId;
                        VerticalAssembliesId = LeftAssemblyId;
                        HorizontalAssembliesId = LeftAssemblyId;
                        AllAssembliesId = LeftAssemblyId;
                    }
                    else if (value == SAOSideSelectionEnum.HorizontalsandVerticals)
                    {
                        // For example, Left "A" and Top "B" become Left and Right "A", Top and
                        // Bottom "B", Vertical "A" and Horizontal "B".
                        RightAssemblyId = LeftAssemblyId;
                        VerticalAssembliesId = LeftAssemblyId;
                        BottomAssemblyId = TopAssemblyId;
                        HorizontalAssembliesId = TopAssemblyId;
                    }

                    _isUpdating = false;
                }
            }
        }


        public string AllAssembliesId
        {
            get => _allAssembliesId;
            set
            {
                base.SetProperty(ref _allAssembliesId, value);

                if (!_isUpdating)
                {
                    _isUpdating = true;

                    // The flag stops the Left and Top setters from updating the Vertical and
                    // Horizontal selectors, so those keep their earlier values while all four
                    // sides take the new one.
                    RightAssemblyId = value;
                    LeftAssemblyId = value;
                    TopAssemblyId = value;
                    BottomAssemblyId = value;

                    _isUpdating = false;
                }
            }
        }

        public string VerticalAssembliesId
        {
            get => _verticalAssembliesId;
            set
            {
                base.SetProperty(ref _verticalAssembliesId, value);

                if (!_isUpdating)
                {
                    _isUpdating = true;

                    // Only the vertical pair changes, and AllAssembliesId is left as it was even
                    // when the sides no longer agree with it.
                    RightAssemblyId = value;
                    LeftAssemblyId = value;

                    _isUpdating = false;
                }
            }
        }

        public string HorizontalAssembliesId
        {
            get => _horizontalAssembliesId;
            set
            {
                base.SetProperty(ref _horizontalAssembliesId, value);

                if (!_isUpdating)
                {
                    _isUpdating = true;

                    // Only Top and Bottom change, and Left, Right and the other selectors stay
                    // untouched.
                    TopAssemblyId = value;
                    BottomAssemblyId = value;

                    _isUpdating = false;
                }
            }
        }

        public bool HorizontalsContinuousIsChecked
        {
            get => ContinuousType == ContinuousType.Horizontal;
            set
            {
                // Acts like a radio button: unchecking is ignored, and only checking sets the
                // continuous direction.
                if (!value) return;
                ContinuousType = ContinuousType.Horizontal;

                // The ContinuousType setter announces its own change, and this call adds the
                // notification for this checkbox's name.
                RaisePropertyChanged();
                ValidateProperty(nameof(HorizontalsContinuousIsChecked), value);
            }
        }

        public bool VerticalsContinuousIsChecked
        {
            get => ContinuousType == ContinuousType.Vertical;
            set
            {
                if (!value) return;
                // As with the horizontal checkbox, unchecking is ignored and only checking
                // switches ContinuousType.
                ContinuousType = ContinuousType.Vertical;

                RaisePropertyChanged();
                ValidateProperty(nameof(VerticalsContinuousIsChecked), value);
            }
        }

        public ObservableCollection<IFramingSystemAssemblyViewModel> StopAdapterAssemblyOptions
        {
            get => _stopAdapterAssemblyOptions;
            set
            {
                base.SetProperty(ref _stopAdapterAssemblyOptions, value);
                // DefaultStopAssembly is announced again with each new list, although its getter
                // does not read the list.
                RaisePropertyChanged(nameof(DefaultStopAssembly));
            }
        }

        /// <summary>
        /// Always null, whatever the assembly options are.
        /// </summary>
        public IFramingSystemAssemblyViewModel DefaultStopAssembly => null;
        /// <summary>
        /// The constructor sets this before it reads the assembly lists. Assigning it later does
        /// not refresh StopAdapterAssemblyOptions.
        /// </summary>
        public FramingSystemViewModel FramingSystem { get; set; }
    }
}
