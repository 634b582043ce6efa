using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
	/// <summary>
	/// A single component type.
	/// </summary>
	public class ComponentType
	{
		// constructors
		public ComponentType()
		{
		}

		/// <summary>
		/// Id and Name have private setters, so this constructor is the only way to give a type its
		/// values.
		/// </summary>
		public ComponentType(int id, string name)
		{
			this.SetValues(id, name);
		}

		/// <summary>
		/// Gets the id.
		/// </summary>
		public int Id { get; private set; }

		/// <summary>
		/// Gets the name.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Sets the values.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="typeName">Name of the type.</param>
		private void SetValues(int id, string typeName)
		{
			// Nothing is checked here; a null or duplicate name fails later, when Initialize adds
			// the type to the dictionaries.
			this.Id = id;
			this.Name = typeName;
		}
	}

	/// <summary>
	/// Lookup of the known component types.
	/// </summary>
	public partial class ComponentTypes
	{
		// A place to store our known collection of ComponentTypes
        static ComponentTypeIdsDictionary _componentTypesById = new ComponentTypeIdsDictionary();
        /// <summary>
        /// Static and shared by every instance; they are filled lazily and never cleared.
        /// </summary>
        static ComponentTypeNamesDictionary _componentTypesByName = new ComponentTypeNamesDictionary();
        static Dictionary<int, String> displayNamesById = new Dictionary<int, String>();

		///<summary>
		/// Holds a static collection of component types, keyed by Id.
		///</summary>
		[ComVisible(false)]
		public static Dictionary<int, ComponentType> ComponentTypesById
		{
			// The first read fills both maps; Initialize locks, so a read made while another thread
			// fills them waits for the whole table.
			get { Initialize(); return _componentTypesById; }
		}

		///<summary>
		/// Holds a static collection of component types, keyed by name.
		///</summary>
		[ComVisible(false)]
		public static Dictionary<string, ComponentType> ComponentTypesByName
		{
			// Triggers the same lazy fill as the by-id map, so either property can be read first.
			get { Initialize(); return _componentTypesByName; }
		}

		#region Constructor and Initialization tasks

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentTypes"/> class.
		/// </summary>
		public ComponentTypes()
		{
			// Creating an instance only makes sure the static tables are filled; the instance
			// itself holds no state.
			Initialize();
		}
		#region Methods
		/// <summary>
		/// Fills the static component type collections if they are still empty.
		/// </summary>
		[ComVisible(false)]
		public static void Initialize()
		{
			// Only the id map is checked, so a failure partway through could leave the name map
			// filled while the id map is not.
			lock (_componentTypesById)
			if (_componentTypesById.Count == 0)
			{
				// Builds the full list first, then adds each type to both maps under the same
				// object.
				List<ComponentType> componentTypes = new List<ComponentType>();
				IntiailizeComponentTypesList(componentTypes);
				foreach (var type in componentTypes)
				{
					// Dictionary.Add throws on a duplicate, so every name and every id in the list
					// must be unique.
					_componentTypesByName.Add(type.Name, type);
					_componentTypesById.Add(type.Id, type);
				}
				// Runs only inside the empty check, so the display names are added once and repeat
				// calls cannot raise a duplicate-key error.
				InitializeComponentTypesDisplayNamesById();
			}
		}

		/// <summary>
		/// Ids are not continuous; for example 46, 47 and 51 to 73 are unused, so never find a type
		/// by its position in the list.
		/// </summary>
		private static void IntiailizeComponentTypesList(List<ComponentType> ComponentTypes)
		{
			ComponentTypes.Add(new ComponentType(1, "Head"));
			ComponentTypes.Add(new ComponentType(2, "Sill"));
			ComponentTypes.Add(new ComponentType(3, "Horizontal"));
			ComponentTypes.Add(new ComponentType(4, "Vertical"));
			ComponentTypes.Add(new ComponentType(5, "Left Wjamb"));
			ComponentTypes.Add(new ComponentType(6, "Right Wjamb"));
			ComponentTypes.Add(new ComponentType(7, "Head Face Cvr"));
			ComponentTypes.Add(new ComponentType(8, "Head Receptor"));
			ComponentTypes.Add(new ComponentType(9, "Sill Face Cvr"));
			ComponentTypes.Add(new ComponentType(10, "Sill Receptor"));
			ComponentTypes.Add(new ComponentType(11, "Horz Face Cvr"));
			ComponentTypes.Add(new ComponentType(12, "Glazing Adapter"));
			ComponentTypes.Add(new ComponentType(13, "Horz Stops"));
			ComponentTypes.Add(new ComponentType(14, "Vert Stops"));
			ComponentTypes.Add(new ComponentType(15, "Head Vinyl"));
			ComponentTypes.Add(new ComponentType(16, "Sill Vinyl"));
			ComponentTypes.Add(new ComponentType(17, "Horz Vinyl"));
			ComponentTypes.Add(new ComponentType(18, "Vert Vinyl"));
			ComponentTypes.Add(new ComponentType(19, "Left WJamb Vinyl"));
			ComponentTypes.Add(new ComponentType(20, "Right WJamb Vinyl"));
			ComponentTypes.Add(new ComponentType(21, "Face Cvr Vinyl"));
			ComponentTypes.Add(new ComponentType(22, "Left Door Jamb Vinyl"));
			ComponentTypes.Add(new ComponentType(23, "Right Door Jamb Vinyl"));
			ComponentTypes.Add(new ComponentType(24, "Glazing Vinyl"));
			ComponentTypes.Add(new ComponentType(25, "Perimeter Vinyl"));
			ComponentTypes.Add(new ComponentType(26, "Per Elev"));
			ComponentTypes.Add(new ComponentType(27, "Per Head"));
			ComponentTypes.Add(new ComponentType(28, "Per Sill"));
			ComponentTypes.Add(new ComponentType(29, "Per Horz"));
			ComponentTypes.Add(new ComponentType(30, "Per Vert"));
			ComponentTypes.Add(new ComponentType(31, "Per Left Wjamb"));
			ComponentTypes.Add(new ComponentType(32, "Per Right Wjamb"));
			ComponentTypes.Add(new ComponentType(33, "Per Head Receptr"));
			ComponentTypes.Add(new ComponentType(34, "Per Sill Receptr"));
			ComponentTypes.Add(new ComponentType(35, "Per Lite"));
			ComponentTypes.Add(new ComponentType(36, "Per Lite at Head"));
			ComponentTypes.Add(new ComponentType(37, "Per Lite at Sill"));
			ComponentTypes.Add(new ComponentType(38, "Per Lite at Horz"));
			ComponentTypes.Add(new ComponentType(39, "Per Lite at Vert"));
			ComponentTypes.Add(new ComponentType(40, "Per Joint"));
			ComponentTypes.Add(new ComponentType(41, "Face Clip"));
			ComponentTypes.Add(new ComponentType(42, "Per Entrance1"));
			ComponentTypes.Add(new ComponentType(43, "Per Head at Vert"));
			ComponentTypes.Add(new ComponentType(44, "Per Sill at Vert"));
			ComponentTypes.Add(new ComponentType(45, "Per Horz at Vert"));
			ComponentTypes.Add(new ComponentType(48, "Per Horz at Door Jamb"));
			ComponentTypes.Add(new ComponentType(49, "Per Head at Door Jamb"));
			ComponentTypes.Add(new ComponentType(50, "Per Sill at Door Jamb"));
			ComponentTypes.Add(new ComponentType(74, "Door Frame Package"));
			ComponentTypes.Add(new ComponentType(75, "Door Leaf Package"));
			ComponentTypes.Add(new ComponentType(76, "Per Left Door Jamb"));
			ComponentTypes.Add(new ComponentType(77, "Per Right Door Jamb"));
			ComponentTypes.Add(new ComponentType(78, "Per Door Head"));
			ComponentTypes.Add(new ComponentType(79, "Per Threshold"));
			ComponentTypes.Add(new ComponentType(80, "Per Entrance2"));
			ComponentTypes.Add(new ComponentType(81, "Left Door Jamb"));
			ComponentTypes.Add(new ComponentType(82, "Left Door Jamb Filler"));
			ComponentTypes.Add(new ComponentType(83, "Left Jamb Stop"));
			ComponentTypes.Add(new ComponentType(84, "Right Door Jamb"));
			ComponentTypes.Add(new ComponentType(85, "Right Door Jamb Filler"));
			ComponentTypes.Add(new ComponentType(86, "Right Jamb Stop"));
			ComponentTypes.Add(new ComponentType(87, "Door Head"));
			ComponentTypes.Add(new ComponentType(88, "Door Head Stop"));
			ComponentTypes.Add(new ComponentType(89, "Door Frame Head"));
			ComponentTypes.Add(new ComponentType(90, "Vert Trans Stop"));
			ComponentTypes.Add(new ComponentType(93, "Hoz Trans Stop"));
			ComponentTypes.Add(new ComponentType(94, "Threshold"));
			ComponentTypes.Add(new ComponentType(95, "Per Door Entrance"));
			ComponentTypes.Add(new ComponentType(96, "Per Door Leaf"));
			ComponentTypes.Add(new ComponentType(97, "Per Door Lite"));
			ComponentTypes.Add(new ComponentType(98, "Door Glazing Gasket"));
			ComponentTypes.Add(new ComponentType(99, "Door Top Rail"));
			ComponentTypes.Add(new ComponentType(100, "Door Bottom Rail"));
			ComponentTypes.Add(new ComponentType(101, "Door Hinge Stile"));
			ComponentTypes.Add(new ComponentType(102, "Door Lock Stile"));
			ComponentTypes.Add(new ComponentType(103, "Door Mid Rail"));
			ComponentTypes.Add(new ComponentType(104, "Horizontal 2"));
			ComponentTypes.Add(new ComponentType(105, "Horizontal 3"));
			ComponentTypes.Add(new ComponentType(106, "Horizontal 4"));
			ComponentTypes.Add(new ComponentType(107, "Door Glass Stop"));
			ComponentTypes.Add(new ComponentType(108, "Per Hoz at WJ"));
			ComponentTypes.Add(new ComponentType(109, "Per Head at WJ"));
			ComponentTypes.Add(new ComponentType(110, "Per Sill at WJ"));
			ComponentTypes.Add(new ComponentType(111, "Per Lite at WJ"));
			ComponentTypes.Add(new ComponentType(112, "Door Meeting Stile"));
			ComponentTypes.Add(new ComponentType(113, "Per Hoz 2"));
			ComponentTypes.Add(new ComponentType(114, "Per Hoz 3/4"));
			ComponentTypes.Add(new ComponentType(115, "WeatherStrip"));
            // New types must take an unused id and a unique name, or Initialize throws.
            ComponentTypes.Add(new ComponentType(116, "Left Door Jamb Flat Filler"));
            ComponentTypes.Add(new ComponentType(117, "Right Door Jamb Flat Filler"));
        }

		/// <summary>
		/// Initializes a static dictionary of component type display names, keyed by Id.
		/// </summary>
		private static void InitializeComponentTypesDisplayNamesById()
		{
			// Only these ids have a display name; every other id gets an empty string from
			// GetDisplayName.
			displayNamesById.Add(96, "Per Door");
			displayNamesById.Add(80, "Per Door Frame");
			displayNamesById.Add(74, "Per Door Frame Package");
			displayNamesById.Add(75, "Per Door Leaf Package");
			displayNamesById.Add(79, "Per Door Threshold");
            displayNamesById.Add(42, "Per Entrance (Door Frame)");
            displayNamesById.Add(95, "Per Entrance (Door)");
        }
		#endregion
		#endregion

		/// <summary>
		/// Returns a dictionary of ComponentTypes that are known to this version of IxbeFen, keyed by Id
		/// </summary>
		///<returns>A dictionary of ComponentTypes that are known to this version of IxbeFen</returns>
        [ComVisible(true)]
        public ComponentTypeIdsDictionary GetComponentTypesById()
		{
			// The cast works because the backing fields are created as these dictionary
			// subclasses.
			return (ComponentTypeIdsDictionary)ComponentTypesById;
		}

		/// <summary>
		/// Returns a dictionary of ComponentTypes that are known to this version of IxbeFen, keyed by name
		/// </summary>
		///<returns>A dictionary of ComponentTypes that are known to this version of IxbeFen</returns>
        [ComVisible(true)]
        public ComponentTypeNamesDictionary GetComponentTypesByName()
		{
			return (ComponentTypeNamesDictionary)ComponentTypesByName;
		}

        /// <summary>
        /// Maps each per-member misc type to its assembly name; for example 27 "Per Head" maps to
        /// "Head". Only the keys are read here.
        /// </summary>
        private static readonly IReadOnlyDictionary<Int32, String> MiscComponentToAssemblyMap = new Dictionary<Int32, String>()
        {
            [27] = "Head",
            [29] = "Horizontal",
            [113] = "Horizontal 2",
            [114] = "Horizontal 3",
            [28] = "Sill",
            [31] = "WJamb Left",
            [32] = "WJamb Right",
            [30] = "Vertical",
            [34] = "SubSill",
            [33] = "SubHead"
        };

        /// <summary>
        /// Determines whether a given component can have spaced parts.
        /// </summary>
        /// <returns><c>true</c> if they have the correct sub assembly, <c>false</c> otherwise.</returns>
        public static Boolean ComponentCanHaveSpacedParts(Int32 componentId)
        {
            // A component counts only if its id is a key here, whatever value it maps to.
            return MiscComponentToAssemblyMap.ContainsKey(componentId);
        }

        /// <summary>
        /// The face cover and stop ids map to an empty assembly name but still count, because only
        /// the key is checked.
        /// </summary>
        private static readonly IReadOnlyDictionary<Int32, String> ExtrusionComponentToAssemblyMap = new Dictionary<Int32, String>()
        {
            [1] = "Head",
            [3] = "Horizontal",
            [104] = "Horizontal 2",
            [105] = "Horizontal 3",
            [106] = "Horizontal 4",
            [2] = "Sill",
            [5] = "WJamb Left",
            [6] = "WJamb Right",
            [4] = "Vertical",
            [10] = "SubSill",
            [8] = "SubHead",
            [7] = String.Empty,
            [11] = String.Empty,
            [9] = String.Empty,
            [13] = String.Empty,
            [14] = String.Empty
        };

        /// <summary>
        /// Determines whether a given component can have length adjustments.
        /// </summary>
        /// <returns><c>true</c> if they have the correct sub assembly, <c>false</c> otherwise.</returns>
        public static Boolean ComponentCanHaveLengthAdjustments(Int32 componentId)
        {
            return ExtrusionComponentToAssemblyMap.ContainsKey(componentId);
        }

        /// <summary>
        /// Returns an empty string, not null, for an id that has no display name.
        /// </summary>
        public static String GetDisplayName(Int32 componentId)
        {
            // Reads the static map directly and does not trigger Initialize, so it returns empty
            // until the tables have been filled.
            return displayNamesById.ContainsKey(componentId) ? displayNamesById[componentId] : String.Empty;
        }
    }
}
