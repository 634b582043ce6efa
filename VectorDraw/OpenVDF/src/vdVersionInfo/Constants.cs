/*
 * Holds compile-time string constants for version numbers, wrapper names and type-library GUIDs.
 * Standard joins the four parts with dots, giving 8.8003.0.4, while Converter4 keeps Minor and
 * both revision parts but puts 4 in place of Major, giving 4.8003.0.4; build is Minor alone.
 * Because every member is const, its value is copied into each use at compile time, so changing
 * one means rebuilding the code that reads it.
 */
namespace vdVersionInfo
{
   /// <summary>
   /// Version string constants.
   /// </summary>
   internal static class Constants
   {
      /// <summary>Version Major</summary>
      const string Major = "8";
      /// <summary>Revision Minor</summary>
      const string Minor = "8003";
      /// <summary>Revision PVCS</summary>
      const string RevisionMajor = "0";
      /// <summary>Revision Build</summary>
      const string RevisionBuild = "4";
      /// <summary>Version</summary>
      internal const string Standard = Major + "." + Minor + "." + RevisionMajor + "." + RevisionBuild;
      /// <summary>Version</summary>
      internal const string Converter4 = "4." + Minor + "." + RevisionMajor + "." + RevisionBuild;
      /// <summary>Build version</summary>
      internal const string build = Minor;
      /// <summary>Wrapper version for dotnet</summary>
      internal const string VDFRAMECONTROL_WRAPPER = "_vdFrameComWrapper (8.x)";
      /// <summary>Wrapper version for dotnet</summary>
      internal const string VDGRIDCONTROL_WRAPPER = "_vdGripComWrapper (8.x)";
      /// <summary>Wrapper version for dotnet</summary>
      internal const string VDPROCONTROL_WRAPPER = "_vdProComWrapper (8.x)";
      /// <summary>Wrapper version for dotnet</summary>
      internal const string VDCOMMANDLINECONTROL_WRAPPER = "VectorDraw CommandLine Control (8.x)";

      /// <summary>VectorDraw Components.</summary>
      internal const string VDRAWCOMPONENTS = "VectorDraw Components (8.x)";

      // TLIB GUIDs
      //VectorDraw.Actions.dll
      internal const string GUID_VECTRODRAW_ACTIONS_LIB = "963BC29C-6F91-433a-88ED-59F08D1C7141";
      //VectorDraw.Geometry.dll
      internal const string GUID_VECTRODRAW_GEOMETRY_LIB = "97F70494-3355-4d25-8A9B-26E5CD846E50";
      //VectorDraw.Render.dll
      internal const string GUID_VECTRODRAW_RENDER_LIB = "977F5B5D-8198-4f41-B2CB-25B742DF61ED";

      //VectorDraw.Serialize.dll
      internal const string GUID_VECTRODRAW_SERIALIZE_LIB = "729F1920-2308-4618-BB59-AA1B14342BE3";

      //VectorDraw.Professional.dll
      internal const string GUID_VECTRODRAW_PROFESSIONAL_LIB = "CFF8A530-61BE-4416-8EB3-047160921536";
      /// <summary>
      /// Unlike the entries above, these lines carry no comment naming a DLL; each value is a GUID
      /// in hyphenated form without braces.
      /// </summary>
      internal const string GUID_VECTRODRAW_VDRAWPRO5_LIB = "A30F13D7-6CF3-4a55-B871-C5450A3EB5AE";
      internal const string GUID_VECTRODRAW_VDPROCONTROL_LIB = "9999A075-5AF6-4E1C-8942-FBF0FFFEC282";
      /// <summary>
      /// From here the hex digits are lowercase; GUID parsing ignores case, but an ordinal string
      /// comparison against these values would not.
      /// </summary>
      internal const string GUID_VECTRODRAW_VDCOMMANDLINE_LIB = "bc0af5af-4600-4e90-910c-adda88e55613";
      internal const string GUID_VECTRODRAW_VDSCROLLABLE_LIB = "146d8567-ab40-4a82-8fbb-ac2e92448ff5";
      internal const string GUID_VECTRODRAW_VDROPERTYGRID_LIB = "3aeb0489-57c7-44ca-8728-1b0e590a7cad";
      internal const string GUID_VECTRODRAW_VDRAY_LIB = "88f8ac51-c77d-43f0-a815-df89f35962fb";
   }
}
