/*
 * Wraps a cut list item for one grid row and adds display values read from two lookups passed in
 * at construction: elevations keyed by id and descriptions keyed by assembly type. ElevationIndex,
 * ElevationMark and AssemblyTypeName are computed on every read rather than stored.
 * OnPropertyChanged raises notifications for them whenever ElevationId or AssemblyType changes, so
 * bound cells refresh. RowIndex and ExceedsStockLength are notifying properties set from outside.
 */
using System.Collections.Generic;
using FendeVio.Core.Processing;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Modules.Main.UI.CutList
{
    public class CutListGridItemViewModel : CutListItemViewModel
    {
        /// <summary>
        /// The enumeration order of this map decides the numbers that ElevationIndex reports.
        /// </summary>
        private readonly IReadOnlyDictionary<string, Elevation> _elevationsById;

        private readonly IReadOnlyDictionary<AssemblyType, string> _assemblyTypeToDescriptionMap;

        private int _rowIndex;

        private bool _exceedsStockLength;

        public int RowIndex
        {
            get { return _rowIndex; }
            set { SetProperty(ref _rowIndex, value); }
        }

        public bool ExceedsStockLength
        {
            get { return _exceedsStockLength; }
            set { SetProperty(ref _exceedsStockLength, value); }
        }

        public CutListGridItemViewModel(IReadOnlyDictionary<string, Elevation> elevationsById,
            IReadOnlyDictionary<AssemblyType, string> assemblyTypeToDescriptionMap)
        {
            // Null maps are rejected up front because the derived getters read them without
            // checks.
            _elevationsById = elevationsById ?? throw new System.ArgumentNullException(nameof(elevationsById));
            _assemblyTypeToDescriptionMap = assemblyTypeToDescriptionMap ?? throw new System.ArgumentNullException(nameof(assemblyTypeToDescriptionMap));
        }

        public CutListGridItemViewModel(CutListItem item, Part part, IReadOnlyDictionary<string, Elevation> elevationsById,
           IReadOnlyDictionary<AssemblyType, string> assemblyTypeToDescriptionMap)
            : base(item, part)
        {
            _elevationsById = elevationsById ?? throw new System.ArgumentNullException(nameof(elevationsById));
            _assemblyTypeToDescriptionMap = assemblyTypeToDescriptionMap ?? throw new System.ArgumentNullException(nameof(assemblyTypeToDescriptionMap));
        }

        /// <summary>
        /// Gives the 1-based position of the item's elevation in the map's enumeration order. For
        /// example, with three elevations and a match on the second one, it returns 2. An id that
        /// is not in the map yields 4, and a null ElevationId yields -1.
        /// </summary>
        public int ElevationIndex
        {
            get
            {
                if (ElevationId == null)
                {
                    return -1;
                }

                bool elevationFound = _elevationsById.TryGetValue(ElevationId, out Elevation elevation);

                int elevationIndex = 1;
                foreach (var kvp in _elevationsById)
                {
                    // if the element was not found, just return the number of elevations + 1
                    if (elevationFound && kvp.Value.Id == elevation.Id)
                    {
                        return elevationIndex;
                    }

                    elevationIndex++;
                }

                return elevationIndex;
            }
        }

        public string ElevationMark
        {
            get
            {
                // Returns null when the id is null or not in the map; otherwise it returns that
                // elevation's Code.
                if (ElevationId != null && _elevationsById.TryGetValue(ElevationId, out var elevation))
                {
                   return elevation.Code;
                }

                return null;
            }
        }

        public string AssemblyTypeName
        {
            get
            {
                // AssemblyType is used directly as the key, and any type without an entry shows as
                // null.
                if (_assemblyTypeToDescriptionMap.TryGetValue(AssemblyType, out var assemblyTypeName))
                {
                    return assemblyTypeName;
                }

                return null;
            }
        }

        /// <summary>
        /// The nested calls re-enter this override with the derived property names. Those names
        /// match neither check, so the recursion stops after one level.
        /// </summary>
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if(args.PropertyName == nameof(ElevationId))
            {
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(ElevationIndex)));
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(ElevationMark)));
            }

            if (args.PropertyName == nameof(AssemblyType))
            {
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(AssemblyTypeName)));
            }
        }
    }
}
