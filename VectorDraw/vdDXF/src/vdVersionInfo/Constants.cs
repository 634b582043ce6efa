using System;

namespace vdVersionInfo {
    /// <summary>
    /// Template class that holds current Product constant information  
    /// </summary>
	static class Constants {
        #region Version number constant information

        /// <summary>
        /// Major version value
        /// </summary>
        const string Major = "8";

        /// <summary>
        /// Minor version value
        /// </summary>
        const string 
            
        Minor = "8003";
        

        /// <summary>
        /// Revision major value
        /// </summary>
        const string 
            
        RevisionMajor = "0";
        

        /// <summary>
        /// Revision version value
        /// </summary>
        const string 
            
        RevisionBuild = "4";
        


        /// <summary>
        /// Minimum number needed to create standard application project
        /// Field value: 8.8003.0.4
        /// </summary>
        internal const string
            Standard =
                Major + "." + Minor + "." + RevisionMajor + "." + RevisionBuild;

        /// <summary>
        /// Minimum number needed to create converter4 project
        /// Field value: 4.8003.0.4
        /// </summary>
        internal const string
            Converter4 = RevisionBuild + "." + Minor + "." + RevisionMajor + "." + RevisionBuild;

        /// <summary>
        /// Minimum number needed to create vdDxfConverter project
        /// Field value: 8003
        /// </summary>
        internal const string
            build =
            Minor;
        #endregion

        #region Application or Component Name Constants

        #region Constants associated with Wrapper's section
        /// <summary>
        /// Name of VdFrameControl's Wrapper
        /// Field value: _vdFrameComWrapper (8.x)
        /// </summary>
        internal const string VDFRAMECONTROL_WRAPPER = @"_vdFrameComWrapper (8." + "x)";
        /// <summary>
        /// Name of the VdGridControl COM wrapper. Field value: _vdGripComWrapper (8.x). The "8." +
        /// "x)" split only joins at compile time, so the result is still a single constant string.
        /// </summary>
        internal const string VDGRIDCONTROL_WRAPPER = @"_vdGripComWrapper (8." + "x)";
        /// <summary>
        /// Name of the VdProControl COM wrapper. Field value: _vdProComWrapper (8.x). Like the
        /// other wrapper names, its major number is written out as "8." by hand and does not follow
        /// Major.
        /// </summary>
        internal const string VDPROCONTROL_WRAPPER = @"_vdProComWrapper (8." + "x)";
        #endregion

        #region Constants associated with miscelaneous section
        /// <summary>
        /// Name of VectorDraw CommandLine COM wrapper
        /// Field value: VectorDraw CommandLine Control (8.x)
        /// </summary>
        internal const string
            VDCOMMANDLINECONTROL_WRAPPER = @"VectorDraw CommandLine Control (8." + "x)";
        /// <summary>
        /// Name of VectorDraw Components Manifest
        /// Field value: VectorDraw Components (8.x)
        /// </summary>
        internal const string VDRAWCOMPONENTS = @"VectorDraw Components (8." + "x)";
        #endregion

        #region Constants associated with GUID section

        /// <summary>
        /// Type Library : VectorDraw Actions
        /// GUID: 963BC29C-6F91-433a-88ED-59F08D1C7141
        /// </summary>
        internal const string GUID_VECTRODRAW_ACTIONS_LIB =
            "963BC29C-6F91-433a-88ED-59F08D1C7141";

        /// <summary>
        /// Type Library : VectorDraw Geometry
        /// GUID: 97F70494-3355-4d25-8A9B-26E5CD846E50
        /// </summary>
        internal const string GUID_VECTRODRAW_GEOMETRY_LIB =
            "97F70494-3355-4d25-8A9B-26E5CD846E50";

        /// <summary>
        /// Type Library : VectorDraw Render
        /// GUID: 977F5B5D-8198-4f41-B2CB-25B742DF61ED
        /// </summary>
        internal const string GUID_VECTRODRAW_RENDER_LIB =
            "977F5B5D-8198-4f41-B2CB-25B742DF61ED";

        /// <summary>
        /// Type Library : VectorDraw Serialize
        /// GUID: 729F1920-2308-4618-BB59-AA1B14342BE3
        /// </summary>
        internal const string GUID_VECTRODRAW_SERIALIZE_LIB =
            "729F1920-2308-4618-BB59-AA1B14342BE3";

        /// <summary>
        /// Type Library : VectorDraw Professional
        /// GUID: CFF8A530-61BE-4416-8EB3-047160921536
        /// </summary>
        internal const string GUID_VECTRODRAW_PROFESSIONAL_LIB =
            "CFF8A530-61BE-4416-8EB3-047160921536";

        /// <summary>
        /// Type Library : VectorDraw Professional
        /// GUID: A30F13D7-6CF3-4a55-B871-C5450A3EB5AE
        /// </summary>
        internal const string GUID_VECTRODRAW_VDRAWPRO5_LIB =
            "A30F13D7-6CF3-4a55-B871-C5450A3EB5AE";

        /// <summary>
        /// Type Library : VectorDraw VdProControl
        /// GUID: 9999A075-5AF6-4E1C-8942-FBF0FFFEC282
        /// </summary>
        internal const string GUID_VECTRODRAW_VDPROCONTROL_LIB =
            "9999A075-5AF6-4E1C-8942-FBF0FFFEC282";

        /// <summary>
        /// Type Library : VectorDraw CommandLineControl
        /// GUID: bc0af5af-4600-4e90-910c-adda88e55613
        /// </summary>
        internal const string
            GUID_VECTRODRAW_VDCOMMANDLINE_LIB =
            "bc0af5af-4600-4e90-910c-adda88e55613";

        /// <summary>
        /// Type Library : VectorDraw ScrollableControl
        /// GUID: 146d8567-ab40-4a82-8fbb-ac2e92448ff5
        /// </summary>
        internal const string
            GUID_VECTRODRAW_VDSCROLLABLE_LIB =
            "146d8567-ab40-4a82-8fbb-ac2e92448ff5";

        /// <summary>
        /// Type Library : VectorDraw PropertyGrid
        /// GUID: 3aeb0489-57c7-44ca-8728-1b0e590a7cad
        /// </summary>
        internal const string
            GUID_VECTRODRAW_VDROPERTYGRID_LIB =
            "3aeb0489-57c7-44ca-8728-1b0e590a7cad";

        /// <summary>
        /// Type Library : VectorDraw Ray
        /// GUID: 88f8ac51-c77d-43f0-a815-df89f35962fb
        /// </summary>
        internal const string
            GUID_VECTRODRAW_VDRAY_LIB =
            "88f8ac51-c77d-43f0-a815-df89f35962fb";
        #endregion

        #endregion
    }
}
