/*
 * Two Prism bindable view models sit between the assembly configuration models and the UI.
 * GlazingOptionViewModel is filled from a GlazingOption by resolving its stored part-number
 * strings against a lookup of Part objects. It turns back into a GlazingOption by reading the part
 * numbers off the chosen parts. JointAssemblyViewModel wraps each part list of a
 * JointConfiguration in AssemblyPartViewModel items and rebuilds a configuration from their Model
 * values. Every property setter goes through SetProperty, so bound controls are notified when a
 * value changes.
 */
using Prism.Mvvm;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.UI.Main;

namespace FendeVio.Modules.Main.UI.FramingSystems
{
    /// <summary>
    /// Holds one glazing option for editing; part references are Part objects here but part-number
    /// strings in the GlazingOption model.
    /// </summary>
    public class GlazingOptionViewModel : BindableBase
    {
        private double _glassThickness;
        public double GlassThickness
        {
            get => _glassThickness;
            set => SetProperty(ref _glassThickness, value);
        }

        private string _label;
        public string Label
        {
            get => _label;
            set => SetProperty(ref _label, value);
        }

        private bool _ssg;
        public bool ForSsg
        {
            get => _ssg;
            set => SetProperty(ref _ssg, value);
        }

        private Part _interiorAdaptor;
        public Part InteriorAdaptor
        {
            get => _interiorAdaptor;
            set => SetProperty(ref _interiorAdaptor, value);
        }

        private Part _exteriorAdaptor;
        public Part ExteriorAdaptor
        {
            get => _exteriorAdaptor;
            set => SetProperty(ref _exteriorAdaptor, value);
        }

        private Part _interiorGasket;
        public Part InteriorGasket
        {
            get => _interiorGasket;
            set => SetProperty(ref _interiorGasket, value);
        }

        private Part _exteriorGasket;
        public Part ExteriorGasket
        {
            get => _exteriorGasket;
            set => SetProperty(ref _exteriorGasket, value);
        }

        private Part _settingBlock;
        public Part SettingBlock
        {
            get => _settingBlock;
            set => SetProperty(ref _settingBlock, value);
        }

        private Part _settingChair;
        public Part SettingChair
        {
            get => _settingChair;
            set => SetProperty(ref _settingChair, value);
        }

        private Part _fastener;
        public Part Fastener
        {
            get => _fastener;
            set => SetProperty(ref _fastener, value);
        }

        private double _fastenerSpacing;
        public double FastenerSpacing
        {
            get => _fastenerSpacing;
            set => SetProperty(ref _fastenerSpacing, value);
        }
        private double _fastenerDistanceFromEnds;
        public double FastenerDistanceFromEnds
        {
            get => _fastenerDistanceFromEnds;
            set => SetProperty(ref _fastenerDistanceFromEnds, value);
        }

        public GlazingOptionViewModel()
        {
        }

        /// <summary>
        /// Scalars are copied unconditionally. Each part reference is assigned only when the model
        /// names a part number that the lookup contains, so a null or unknown number leaves the
        /// current property as it was rather than clearing it. For example, calling this twice on
        /// one instance, with a second model whose Fastener is null, keeps the fastener from the
        /// first model.
        /// </summary>
        public void UpdateFromModel(GlazingOption go, IReadOnlyDictionary<string, Part> partsByPartNumber)
        {
            Label = go.Label;
            GlassThickness = go.GlassThickness;
            ForSsg = go.ForSsg;
            if (go.SettingBlock is not null && partsByPartNumber.TryGetValue(go.SettingBlock, out Part? block)) { SettingBlock = block; }
            if (go.SettingChair is not null && partsByPartNumber.TryGetValue(go.SettingChair, out Part? chair)) { SettingChair = chair; }
            if (go.ExteriorAdaptor is not null && partsByPartNumber.TryGetValue(go.ExteriorAdaptor, out Part? adaptor)) { ExteriorAdaptor = adaptor; }
            if (go.InteriorAdaptor is not null && partsByPartNumber.TryGetValue(go.InteriorAdaptor, out Part? interiorAdaptor)) { InteriorAdaptor = interiorAdaptor; }
            if (go.ExteriorGasket is not null && partsByPartNumber.TryGetValue(go.ExteriorGasket, out Part? gasket)) { ExteriorGasket = gasket; }
            if (go.InteriorGasket is not null && partsByPartNumber.TryGetValue(go.InteriorGasket, out Part? interiorGasket)) { InteriorGasket = interiorGasket; }
            if (go.Fastener is not null && partsByPartNumber.TryGetValue(go.Fastener, out Part? fastener)) { Fastener = fastener; }
            FastenerSpacing = go.FastenerSpacing;
            FastenerDistanceFromEnds = go.FastenerDistanceFromEnds;
        }
        /// <summary>
        /// Unset parts become null part numbers through the null-conditional access. A part skipped
        /// in UpdateFromModel because its number was missing from the lookup is therefore written
        /// back as null on a fresh instance.
        /// </summary>
        public GlazingOption ToModel()
        {
            return new GlazingOption
            {
                Label = Label,
                GlassThickness = GlassThickness,
                ForSsg = ForSsg,
                SettingBlock = SettingBlock?.PartNumber,
                SettingChair = SettingChair?.PartNumber,
                ExteriorAdaptor = ExteriorAdaptor?.PartNumber,
                InteriorAdaptor = InteriorAdaptor?.PartNumber,
                ExteriorGasket = ExteriorGasket?.PartNumber,
                InteriorGasket = InteriorGasket?.PartNumber,
                Fastener = Fastener?.PartNumber,
                FastenerSpacing = FastenerSpacing,
                FastenerDistanceFromEnds = FastenerDistanceFromEnds,
            };
        }
        /// <summary>
        /// Only glass thickness is checked: zero or negative fails, while every part may still be
        /// unset.
        /// </summary>
        public bool IsValid()
        {
            return GlassThickness > 0;
        }
    }
    /// <summary>
    /// Groups the plug, bridge and per-joint part lists of one joint configuration as
    /// AssemblyPartViewModel items.
    /// </summary>
    public class JointAssemblyViewModel : BindableBase
    {
        public JointAssemblyViewModel(JointConfiguration jpm, IReadOnlyDictionary<string, Part> parts, bool isMetric)
        {
            // Each list is mapped item by item, and isMetric is passed to every item. The lookup
            // scans the dictionary pairs with FirstOrDefault, so a part number that is not a key
            // yields a default pair and a null Part is handed to AssemblyPartViewModel. A null
            // list in the model becomes an empty list.
            PlugParts = jpm.PlugParts?.Select(x => new AssemblyPartViewModel(x, parts.FirstOrDefault(p => p.Key == x.PartNumber).Value, isMetric)).ToList() ?? [];
            BridgeParts = jpm.BridgeParts?.Select(x => new AssemblyPartViewModel(x, parts.FirstOrDefault(p => p.Key == x.PartNumber).Value, isMetric)).ToList() ?? [];
            PerJointParts = jpm.PerJointParts?.Select(x => new AssemblyPartViewModel(x, parts.FirstOrDefault(p => p.Key == x.PartNumber).Value, isMetric)).ToList() ?? [];
        }

        private List<AssemblyPartViewModel> _plugParts = [];
        public List<AssemblyPartViewModel> PlugParts
        {
            get => _plugParts;
            set => SetProperty(ref _plugParts, value);
        }
        private List<AssemblyPartViewModel> _bridgeParts = [];
        public List<AssemblyPartViewModel> BridgeParts
        {
            get => _bridgeParts;
            set => SetProperty(ref _bridgeParts, value);
        }
        private List<AssemblyPartViewModel> _perJointParts = [];
        public List<AssemblyPartViewModel> PerJointParts
        {
            get => _perJointParts;
            set => SetProperty(ref _perJointParts, value);
        }

        /// <summary>
        /// Each list is rebuilt from the items' Model values in their current order.
        /// JointAssemblySelections and MeetAssemblySelections are always written as empty, so
        /// selections on the configuration given to the constructor are not carried over.
        /// </summary>
        public JointConfiguration ToModel()
        {
            return new JointConfiguration
            {
                PlugParts = [.. PlugParts.Select(x => x.Model)],
                BridgeParts = [.. BridgeParts.Select(x => x.Model)],
                PerJointParts = [.. PerJointParts.Select(x => x.Model)],
                JointAssemblySelections = [],
                MeetAssemblySelections = []
            };
        }
    }
}
