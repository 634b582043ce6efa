/*
 * Supplies fixed sample rows to the report designer through methods tagged Select, covering
 * headers, glass lites and outlines, elevations and their parts, optimized cuts and their labels,
 * operable windows, labor, stock, final parts, charges, markup sheets, job summaries and
 * entrances. The static parts catalog and the static elevation, entrance and entrance-part lists
 * are shared by every instance. The constructor builds each instance's elevation-part and cut
 * lists from them by array position through CreateElevationPart and CreateCut. Figures such as
 * package costs, glass area, weight and perimeter, cut labels and job totals are worked out as
 * rows are built. Every Select method except GetGlassLabelData first calls ThrowIfNotDesignTime,
 * which throws when the entry assembly's name marks the deployed program.
 */
using System.ComponentModel;
using MeasurementFormatters = ValvoTec.Controls.Input.MeasurementUtils;
using Telerik.Reporting;
using FendeVio.Models;
using FendeVio.Reports.Data.Markup;

namespace FendeVio.Reports.Data
{
    /// <summary>
    /// Marked as a data object so the report designer lists the methods tagged with the Select
    /// attribute as data members. Every list here is fixed sample data for designing layouts, and
    /// most members refuse to run outside design time.
    /// </summary>
    [DataObject]
    public class FendeVioDataSource : IFendeVioReportDataSource
    {
        /// <summary>
        /// Weight of one square foot of 1/8" glass, in pounds. GetGlassData scales it by thickness,
        /// so 1/4" glass counts as 4 × 1.635 = 6.54 lb per square foot.
        /// </summary>
        const double LB_PER_SQFT_OF_1_8TH_INCH_GLASS = 1.635;

        /// <summary>
        /// Density of glass in kilograms per cubic meter. At this density, 1/8-inch glass (3.175
        /// mm) weighs about 2500 × 0.003175 ≈ 7.94 kg per square meter, which is about 1.63 lb per
        /// square foot and close to the pound figure above.
        /// </summary>
        const double KG_PER_CUBIC_METER_OF_GLASS = 2500.0;

        /// <summary>
        /// A catalog row for the sample data. Length is null for parts that are only counted.
        /// CreateCut and AddStock need a Length, so they accept only parts that have one.
        /// </summary>
        internal record Part(
            string Id,
            string DisplayPartNumber,
            string PartNumber,
            string AltPartNumber,
            string PartSuffix,
            string FullPartNumber,
            string Description,
            string Type,
            PartHandling Handling,
            double? Length,
            int PackageQuantity,
            decimal PricePerPackage,
            double Multiplier,
            string FinishId = "fin_1",
            string FinishName = "Black"
            );

        /// <summary>
        /// CreateElevationPart casts this to int, so the declared order fixes the numbers reports
        /// see: Count = 0, Measure = 1, Optimize = 2. Reordering the members changes those numbers.
        /// </summary>
        internal enum PartHandling
        {
            /// <summary>
            /// Every Count part in the catalog has a null Length: the screw, both shear blocks and
            /// the two door packages. None of them can go through CreateCut or AddStock, and they
            /// appear only as whole pieces in the elevation parts.
            /// </summary>
            Count,
            /// <summary>
            /// The one Measure part in the catalog is the gasket, with a Length of 6000. The
            /// constructor lists it several times on the same elevation with different cut lengths,
            /// such as 12.125 and 120.125.
            /// </summary>
            Measure,
            /// <summary>
            /// Every Optimize part in the catalog has a length of 291. These are the only parts
            /// used in the optimized cuts and stock rows, which is why CreateCut and AddStock can
            /// rely on Length being present.
            /// </summary>
            Optimize
        }

        /// <summary>
        /// The constructor and GetOperableWindows pick parts by position, for example _parts[1] for
        /// the 168001 mullion. Inserting or reordering entries silently changes which part each
        /// sample row refers to.
        /// </summary>
        private static readonly Part[] _parts = [
            new Part(
                "prt_1",
                "10-240-4200",
                "102404200",
                null,
                string.Empty,
                "10-240-4200",
                "#12-14 x 3/4in screw",
                "Screws",
                PartHandling.Count,
                null,
                50,
                35,
                1.0),
            new Part(
                "prt_2",
                "168001",
                "168001",
                null,
                string.Empty,
                "168001",
                "1600 L-R Wall 5-3/4in. System - 2-1/2 x 3-13/16 Mullion",
                "Extrusion",
                PartHandling.Optimize,
                291.0,
                1,
                285,
                0.95),
            new Part(
                "prt_3",
                "168-260",
                "168260",
                null,
                string.Empty,
                "168-260",
                "Shear Block Left",
                "Shear Block",
                PartHandling.Count,
                null,
                10,
                100,
                0.93),
            new Part(
                "prt_4",
                "168-261",
                "168261",
                null,
                string.Empty,
                "168-261",
                "Shear Block Right",
                "Shear Block",
                PartHandling.Count,
                null,
                10,
                101,
                0.93),
            new Part(
                "prt_5",
                "G233",
                "G233",
                null,
                string.Empty,
                "G233",
                "Int/Ext Gasket",
                "Gasket",
                PartHandling.Measure,
                6000.0,
                1,
                101,
                0.94),
            new Part(
                Id: "prt_6",
                DisplayPartNumber: "168002",
                PartNumber: "168002",
                null,
                string.Empty,
                "168002",
                "Horizontal Mullion",
                "Extrusion",
                PartHandling.Optimize,
                291.0,
                1,
                260,
                0.95),
            new Part(
                "prt_7",
                "12-222",
                "12222",
                null,
                string.Empty,
                "12-222",
                "This is a test part",
                "Extrusion",
                PartHandling.Optimize,
                291.0,
                1,
                212,
                0.9511111),
            new Part(
                "part_8",
                "DF450-A300-B",
                "DF450A300B",
                null,
                string.Empty,
                "DF450-A300-B",
                "D450 Door Frame Package with Bones of our oppressors",
                "Door Frame Package",
                PartHandling.Count,
                null,
                1,
                1235,
                1),
            new Part(
                "part_9",
                "D450-A300-B",
                "D450A300B",
                null,
                string.Empty,
                "D450-A300-B",
                "D450 Door Package with extra squeeky hinges",
                "Door Package",
                PartHandling.Count,
                null,
                1,
                1235,
                1)
            ];

        /// <summary>
        /// Static, so every instance shares this list, and GetElevations hands out the list itself.
        /// The entrance and entrance-part lists below refer to these elevations by literal Id
        /// strings, so changing an Id here leaves those rows matching no elevation.
        /// </summary>
        private static List<ElevationReportDataItem> elevations = new List<ElevationReportDataItem>
        {
            new ElevationReportDataItem(
                "elv_662aa27e9f797bf53c0b9543",
                3,
                "CW1",
                "West Wall Floors 1-3",
                ElevationType.Standard,
                "1600 L-R Wall : 1/4in. Glass : 2.5 x 5.75 Deep",
                "<System notes>",
                2,
                4,
                120.5,
                240.0,
                0,
                0,
                28_920.0,
                721.00,
                199.0,
                122.0,
                12.0,
                22.0,
                10.0,
                35m,
                0,
                0,
                0,
                0,
                0,
                "",
                1),
            new ElevationReportDataItem(
                "elv_662aa27e9f797bf53c0b9544",
                1,
                "SF1",
                "1st Floor Lobby",
                ElevationType.Standard,
                "1600 L-R Wall : 1/4in. Glass : 2.5 x 5.75 Deep",
                "<System notes>",
                1,
                8,
                120.5,
                240.0,
                1,
                1,
                28_920.0,
                721.00,
                199.0,
                99.0,
                12.0,
                22.0,
                13.0,
                35,
                285,
                0,
                0,
                0,
                0,
                "",
                0),
            new ElevationReportDataItem(
                "elv_662aa27e9f797bf53c0b9545",
                2,
                "SF2",
                "SF2",
                ElevationType.Standard,
                "1600 L-R Wall : 1/4in. Glass : 2.5 x 5.75 Deep",
                "<System notes>",
                1,
                3,
                40.5,
                92.25,
                1,
                2,
                3_736.125,
                265.5,
                199.0,
                122.0,
                12.0,
                22.0,
                9.0,
                639,
                855m,
                0,
                0,
                2100m,
                0,
                "",
                0),
            new ElevationReportDataItem(
                "elv_662aa27e9f797bf53c0b9546",
                4,
                "D1",
                "Front Entrance",
                ElevationType.PunchedOpening,
                "E450 Series Entrance System Pair",
                null,
                2,
                1,
                120.5,
                240,
                1,
                2,
                28_920,
                721.00,
                133,
                354,
                2,
                0,
                2,
                1235,
                0,
                0,
                0,
                2200,
                0,
                "",
                1)
        };

        /// <summary>
        /// Rebuilds the elevation parts and optimized cuts for each instance from the shared static
        /// elevations and parts. The list indexes used here must stay in step with the order of
        /// those arrays.
        /// </summary>
        public FendeVioDataSource()
        {
            // Each row's cost is worked out from the part's package size and price, not stored.
            // For example, 4 of _parts[0] (50 per package, 35 per package) need 1 package, costing
            // 35.
            elevationParts = new List<ElevationPartReportDataItem>
            {
                CreateElevationPart(elevations[0], _parts[0], "Horizontal 1", 4),
                CreateElevationPart(elevations[1], _parts[0], "Horizontal 1", 4),
                CreateElevationPart(
                    elevations[1],
                    _parts[1],
                    "Vertical",
                    1,
                    114.0),
                CreateElevationPart(
                    elevations[2],
                    _parts[1],
                    "Horizontal 1",
                    1,
                    77),
                CreateElevationPart(elevations[2], _parts[0], "Horizontal 1", 4),
                CreateElevationPart(
                    elevations[2],
                    _parts[1],
                    "Left Jamb",
                    1,
                    120),
                CreateElevationPart(
                    elevations[2],
                    _parts[1],
                    "Vertical",
                    7,
                    31),
                CreateElevationPart(elevations[2], _parts[2], "Horizontal", 1),
                CreateElevationPart(elevations[2], _parts[2], "Horizontal", 1),
                CreateElevationPart(elevations[2], _parts[3], "Horizontal", 8),
                CreateElevationPart(
                    elevations[2],
                    _parts[4],
                    "Horizontal",
                    2,
                    12.125),
                CreateElevationPart(
                    elevations[2],
                    _parts[4],
                    "Horizontal",
                    2,
                    120.125),
                CreateElevationPart(
                    elevations[2],
                    _parts[4],
                    "Horizontal",
                    2,
                    33.0675),
                CreateElevationPart(elevations[3], _parts[7], "Per Door Frame", 1),
                CreateElevationPart(elevations[3], _parts[8], "Per Door Leaf", 1)
            };

            // Cuts are grouped by part and stock number. Within a stock, cut number 0 with cleanup
            // set stands for the trim cut, and a row with isDrop set and "<DROP>" marks stands for
            // the leftover piece. GetLabelData leaves both kinds out.
            optimizedCuts = [
                CreateCut(
                    _parts[1],
                    250d,
                    "Black",
                    1,
                    4,
                    1,
                    0,
                    null,
                    null,
                    null,
                    null,
                    true,
                    "CALVOBEX San Diego Campus",
                    false,
                    true),
                CreateCut(
                    _parts[1],
                    250d,
                    "Black",
                    1,
                    4,
                    10,
                    1,
                    null,
                    null,
                    null,
                    null,
                    false,
                    "CALVOBEX San Diego Campus",
                    false,
                    false),
                CreateCut(
                    _parts[1],
                    250d,
                    "Black",
                    1,
                    4,
                    10,
                    2,
                    null,
                    null,
                    null,
                    null,
                    false,
                    "CALVOBEX San Diego Campus",
                    false,
                    false),
                CreateCut(
                    _parts[1],
                    250d,
                    "Black",
                    1,
                    4,
                    114.75,
                    3,
                    "h-p1r2",
                    "Sill Receptor",
                    "SF1",
                    "Elevation 1",
                    false,
                    "CALVOBEX San Diego Campus",
                    false,
                    false),
                CreateCut(
                    _parts[1],
                    250d,
                    "Black",
                    1,
                    4,
                    31,
                    4,
                    "h-p1r2",
                    "Horizontal",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus",
                    false,
                    false),
                CreateCut(
                    _parts[1],
                    250d,
                    "Black",
                    1,
                    4,
                    31,
                    5,
                    "h-p1r2",
                    "Horizontal",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus",
                    false,
                    false),
                CreateCut(
                    _parts[1],
                    250d,
                    "Black",
                    1,
                    4,
                    31,
                    6,
                    "h-p1r2",
                    "Horizontal",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus",
                    false,
                    false),
                CreateCut(
                    _parts[1],
                    250d,
                    "Black",
                    1,
                    4,
                    20.5,
                    7,
                    null,
                    null,
                    "<DROP>",
                    "<DROP>",
                    false,
                    "CALVOBEX San Diego Campus",
                    true,
                    false),
                CreateCut(
                    _parts[1],
                    288,
                    "Black",
                    2,
                    4,
                    1,
                    0,
                    null,
                    null,
                    null,
                    null,
                    true,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[1],
                    288,
                    "Black",
                    2,
                    4,
                    77,
                    1,
                    "h-p1r2",
                    "Vertical",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[1],
                    288,
                    "Black",
                    2,
                    4,
                    31,
                    2,
                    "h-p1r2",
                    "Sill",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[1],
                    288,
                    "Black",
                    2,
                    4,
                    16,
                    4,
                    "h-p1r0",
                    "Sill",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[1],
                    288,
                    "Black",
                    2,
                    4,
                    31,
                    3,
                    "h-p1r0",
                    "Sill",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[1],
                    288,
                    "Black",
                    2,
                    4,
                    16,
                    5,
                    "h-p1r2",
                    "Head",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[1],
                    288,
                    "Black",
                    2,
                    4,
                    16,
                    6,
                    "h-p1r2",
                    "Head 2",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[1],
                    288,
                    "Black",
                    2,
                    4,
                    16,
                    7,
                    "h-p1r2",
                    "Sill",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[1],
                    288,
                    "Black",
                    2,
                    4,
                    20.5,
                    8,
                    null,
                    null,
                    "<DROP>",
                    "<DROP>",
                    false,
                    "CALVOBEX San Diego Campus",
                    true),
                CreateCut(
                    _parts[1],
                    255,
                    "Black",
                    3,
                    4,
                    212.5,
                    1,
                    "h-p1r2",
                    "Vertical",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus",
                    false,
                    false),
                CreateCut(
                    _parts[1],
                    255,
                    "Black",
                    3,
                    4,
                    42.375,
                    2,
                    null,
                    null,
                    "<DROP>",
                    "<DROP>",
                    false,
                    "CALVOBEX San Diego Campus",
                    true,
                    false),
                CreateCut(
                    _parts[1],
                    288,
                    "Black",
                    4,
                    4,
                    212.5,
                    1,
                    "h-p1r2",
                    "Expansion Vert",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus",
                    false,
                    false),
                CreateCut(
                    _parts[1],
                    288,
                    "Black",
                    4,
                    4,
                    20.5,
                    2,
                    null,
                    null,
                    "<DROP>",
                    "<DROP>",
                    false,
                    "CALVOBEX San Diego Campus",
                    true,
                    false),
                CreateCut(
                    _parts[5],
                    288,
                    "Black",
                    1,
                    1,
                    1,
                    0,
                    "h-p1r2",
                    "Sill",
                    "SF1",
                    "Elevation 1",
                    true,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[5],
                    288,
                    "Black",
                    1,
                    1,
                    1,
                    0,
                    "h-p1r2",
                    "Sill",
                    "SF1",
                    "Elevation 1",
                    true,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[5],
                    288,
                    "Black",
                    1,
                    1,
                    30.9375,
                    1,
                    "h-p1r2",
                    "Sill",
                    "SF3",
                    "Elevation 3",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[5],
                    288,
                    "Black",
                    1,
                    1,
                    31,
                    2,
                    "h-p1r2",
                    "Head",
                    "SF3",
                    "Elevation 3",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[5],
                    288,
                    "Black",
                    1,
                    1,
                    31,
                    3,
                    "h-p1r2",
                    "Head",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[6],
                    250,
                    "Black",
                    1,
                    4,
                    1,
                    0,
                    "h-p1r2",
                    null,
                    "SF1",
                    "Elevation 1",
                    true,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[6],
                    250,
                    "Black",
                    1,
                    4,
                    114.75,
                    1,
                    "h-p1r2",
                    "Sill Receptor",
                    "SF1",
                    "Elevation 1",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[6],
                    250,
                    "Black",
                    1,
                    4,
                    31,
                    2,
                    "h-p1r2",
                    "Horizontal",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[6],
                    250,
                    "Black",
                    1,
                    4,
                    31,
                    3,
                    "h-p1r2",
                    "Horizontal",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[6],
                    250,
                    "Black",
                    1,
                    4,
                    31,
                    4,
                    "h-p1r2",
                    "Horizontal",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[6],
                    288,
                    "Black",
                    2,
                    4,
                    1,
                    0,
                    "h-p1r2",
                    "Sill",
                    "SF1",
                    "Elevation 1",
                    true,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[6],
                    288,
                    "Black",
                    2,
                    4,
                    77,
                    1,
                    "h-p1r2",
                    "Vertical",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[6],
                    288,
                    "Black",
                    2,
                    4,
                    31,
                    2,
                    "h-p1r2",
                    "Sill",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[6],
                    288,
                    "Black",
                    2,
                    4,
                    16,
                    4,
                    "h-p1r2",
                    "Sill",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[6],
                    288,
                    "Black",
                    2,
                    4,
                    31,
                    3,
                    "h-p1r2",
                    "Sill",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[6],
                    288,
                    "Black",
                    2,
                    4,
                    16,
                    5,
                    "h-p1r2",
                    "Head",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[6],
                    288,
                    "Black",
                    2,
                    4,
                    16,
                    6,
                    "h-p1r2",
                    "Head 2",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[6],
                    288,
                    "Black",
                    2,
                    4,
                    16,
                    7,
                    "h-p1r2",
                    "Sill",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[6],
                    255,
                    "Black",
                    3,
                    4,
                    212.5,
                    1,
                    "h-p1r2",
                    "Vertical",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[6],
                    288,
                    "Black",
                    4,
                    4,
                    212.5,
                    1,
                    "h-p1r2",
                    "Expansion Vert",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus"),
                CreateCut(
                    _parts[6],
                    288,
                    "Black",
                    4,
                    4,
                    212.5,
                    1,
                    "h-p1r2",
                    "Expansion Vert",
                    "SF2",
                    "Elevation 2",
                    false,
                    "CALVOBEX San Diego Campus",
                    false,
                    true)
            ];
        }

        /// <summary>
        /// Builds one elevation-part row. The elevation's Quantity must be non-zero, because it
        /// divides both the count and the cost. The part's PackageQuantity must be positive; a zero
        /// gives an infinite package count, and converting that to decimal throws
        /// OverflowException.
        /// </summary>
        internal static ElevationPartReportDataItem CreateElevationPart(
            ElevationReportDataItem elevation,
            Part part,
            string parentComponent,
            int quantity,
            double? cutLength = null)
        {
            // Packages are rounded up, so any partial package is bought whole. For example, 7
            // pieces with 10 per package give ceiling(0.7) = 1 package, and 12 pieces give 2.
            decimal packagesRequired = (decimal)Math.Ceiling((double)quantity / part.PackageQuantity);

            // The per-elevation count uses integer division and drops the remainder: 4 pieces on
            // an elevation of quantity 3 give 1. The per-elevation cost is decimal: 35 / 3 ≈
            // 11.67.
            return new ElevationPartReportDataItem(
                    quantity,
                    quantity / elevation.Quantity,
                    elevation.Id,
                    elevation.Mark,
                    part.Id,
                    part.FullPartNumber,
                    part.Description,
                    part.Type,
                    (int)part.Handling,
                    cutLength,
                    packagesRequired * part.PricePerPackage,
                    packagesRequired * part.PricePerPackage / elevation.Quantity,
                    parentComponent,
                    "finishId",
                    "Drk Bronze");
        }

        /// <summary>
        /// Builds one optimized-cut row. The part must have a Length, because Length!.Value throws
        /// InvalidOperationException when it is null. the stock drop is always 27.125 in this
        /// sample data, whatever stock is passed.
        /// </summary>
        internal static OptimizedCutReportListItem CreateCut(
            Part part,
            double stockLength,
            string finishName,
            int stockNumber,
            int stocksRequired,
            double cutLength,
            int cutNumber,
            string? cutLabel,
            string? parentComponent,
            string? cutElevationMark,
            string? cutElevationName,
            bool cutIsForCleanup,
            string? jobName,
            bool isDrop = false,
            bool isRaked = false,
            double? rakeDropAdded = null)
        {
            // partStockLength comes from the catalog part, while stockLength is the length of this
            // particular stock piece, for example 250 against a catalog length of 291.
            return new OptimizedCutReportListItem(
                partNumber: part.PartNumber,
                displayPartNumber: part.DisplayPartNumber,
                altPartNumber: part.AltPartNumber,
                partSuffix: part.PartSuffix,
                fullPartNumber: part.FullPartNumber,
                partDescription: part.Description,
                partType: part.Type,
                partStockLength: part.Length!.Value,
                pricePerPackage: part.PricePerPackage,
                multiplier: part.Multiplier,
                packageQuantity: part.PackageQuantity,
                stockLength: stockLength,
                stockDrop: 27.125,
                finishName: finishName,
                stockNumber: stockNumber,
                stocksRequired: stocksRequired,
                cutLength: cutLength,
                cutNumber: cutNumber,
                cutLabel: cutLabel,
                parentComponent: parentComponent,
                elevationMark: cutElevationMark,
                elevationName: cutElevationName,
                cutIsForCleanup: cutIsForCleanup,
                isDrop: isDrop,
                isRaked: isRaked,
                rakeDropAdded: rakeDropAdded,
                thumbnailImageBytes: null);
        }

        /// <summary>
        /// Built per instance by the constructor and returned by reference from the getters, so
        /// changes made by a caller show up in later calls on the same instance.
        /// </summary>
        private List<ElevationPartReportDataItem> elevationParts;
        /// <summary>
        /// Cut rows in the constructor's order, grouped by part and then by stock, with stock
        /// numbers restarting at 1 for each part. GetOptimizedCuts returns this list itself and
        /// GetLabelData reads it. A row a caller removes from the returned list is therefore also
        /// missing from later labels on the same instance.
        /// </summary>
        private List<OptimizedCutReportListItem> optimizedCuts;

        /// <summary>
        /// The order in which finished parts are original or reversed.
        /// </summary>
        public CutsInOrder CutOrder
        {
            // Stored only; none of the sample lists here read it.
            get; set;
        }

        /// <summary>
        /// Null by default, and none of the getters here read it. GetElevations returns every
        /// elevation, and the per-elevation parts, entrances and entrance-parts getters narrow
        /// their rows only by their elevationId argument. Setting this set changes no returned
        /// list.
        /// </summary>
        public HashSet<string>? ElevationFilter { get; set; }

        /// <summary>
        /// Always true, because the sample data always behaves as an open job.
        /// </summary>
        public bool IsJobOpen => true;

        /// <summary>
        /// Defaults to false and is only stored. GetGlassData builds the same ten lites, with the
        /// same derived fields, whether or not this is set.
        /// </summary>
        public bool IsAGlassReportContext { get; set; }

        /// <summary>
        /// GetGlassData gives the special-shape lite an SVG Drawing whether or not this flag is
        /// true, so the sample glass rows carry that drawing in either case.
        /// </summary>
        public bool GenerateGlassMakeupImages { get; set; }

        /// <summary>
        /// Defaults to false and is only stored. GetElevations returns the same shared rows
        /// whatever its value.
        /// </summary>
        public bool GenerateElevationImages { get; set; }

        /// <summary>
        /// Null unless a caller assigns it. CreateCut passes null as every cut's thumbnail bytes,
        /// so the cuts from GetOptimizedCuts and the labels built from them carry no image whatever
        /// this dictionary holds.
        /// </summary>
        public Dictionary<string, byte[]>? PartThumbnailImagesByKey { get; set; }

        /// <summary>
        /// A function from one sequence of final-parts rows to another, null unless set.
        /// GetFinalParts returns its three rows in listed order without calling it.
        /// </summary>
        public Func<IEnumerable<FinalPartsReportDataItem>, IEnumerable<FinalPartsReportDataItem>>?
            FinalPartsSortAndFilterOverride { get; set; }

        /// <summary>
        /// A function over the cut sequence, null unless set. GetOptimizedCuts returns the
        /// constructor's list unchanged and never calls it, so setting it does not reorder or
        /// filter the sample cuts.
        /// </summary>
        public Func<IEnumerable<OptimizedCutReportListItem>, IEnumerable<OptimizedCutReportListItem>>?
            OptimizedCutSortAndFilterOverride { get; set; }

        /// <summary>
        /// A function over the label sequence, null unless set. GetLabelData builds its labels in
        /// cut order, with the legend first when it is enabled, and returns them without passing
        /// them through this function.
        /// </summary>
        public Func<IEnumerable<LabelReportDataItem>, IEnumerable<LabelReportDataItem>>?
            LabelSortAndFilterOverride { get; set; }

        /// <summary>
        /// Returns a single header row. The six numbered label and value pairs repeat the named
        /// vendor, job, finish, phone, email and estimator fields, so a layout bound to either form
        /// shows the same text.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<ReportHeaderData> GetHeaderData()
        {
            // Every sample-data member starts with this guard, so a report rendered by the
            // deployed program fails loudly instead of showing sample figures.
            ThrowIfNotDesignTime();

            // Builds a new list on every call, unlike GetElevations, so a caller may change the
            // result without affecting later calls.
            return new List<ReportHeaderData>
            {
                new ReportHeaderData("CALVOBEX San Diego Campus", "PO-2024-0042")
                {
                    // Each SlotNValue repeats a value given elsewhere in this row; for example,
                    // Slot2Value repeats the job name passed to the constructor. Changing one
                    // without the other makes the two forms of the header disagree.
                    FinalPartsPONumber = "MPO-2024-0011",
                    Company = "Totally Reliable Glass Co.",
                    Email = "info@reliableglass.example",
                    Estimator = "Jonathan Doe",
                    Finish = "White",
                    Phone = "(555) 555-0100 x33",
                    VendorName = "Oldcastle Building Envelope",
                    Slot1Label = "Vendor",
                    Slot1Value = "Oldcastle Building Envelope",
                    Slot2Label = "Job",
                    Slot2Value = "CALVOBEX San Diego Campus",
                    Slot3Label = "Finish",
                    Slot3Value = "White",
                    Slot4Label = "Phone",
                    Slot4Value = "(555) 555-0100 x33",
                    Slot5Label = "Email",
                    Slot5Value = "info@reliableglass.example",
                    Slot6Label = "Estimator",
                    Slot6Value = "Jonathan Doe"
                }
            };
        }

        /// <summary>
        /// Decides between design time and the deployed program by the entry assembly's full name.
        /// Any host whose name contains "FendeVio" is treated as the deployed program and gets
        /// RuntimeDataSourceRequiredException.
        /// </summary>
        static void ThrowIfNotDesignTime()
        {
            // Only the entry assembly is consulted: when its full name lacks the marker, the
            // method returns and sample data flows. FullName holds the simple name, version,
            // culture and public key token. The single-argument string.Contains compares
            // ordinally, so the marker must match with exact case.
            var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
            // GetEntryAssembly can return null, for example when called from unmanaged code.
            // Without a name there is no way to decide, so it throws rather than letting sample
            // data through.
            if (entryAssembly == null)
            {
                // This is a plain Exception, not RuntimeDataSourceRequiredException, so code that
                // catches only that type does not catch this case.
                throw new Exception("Unable to determine entry assembly");
            }
            // This is a substring match on the full name, so a designer host whose name happens to
            // contain "FendeVio" is refused as well.
            if (entryAssembly.FullName.Contains("FendeVio"))
                throw new RuntimeDataSourceRequiredException(
                    "It appears this report is being rendered for the deployed program, " +
                    "but the current data source is for design-time only. " +
                    "This usually means you didn't set the DataSource of a subreport. " +
                    "Set the DataSource property from the main report on the SubReport item to override the design-time source.");
        }

        /// <summary>
        /// Builds ten sample lites: two on CW1, three on SF1, two on SF3 and three on SF2. A single
        /// pass then fills each lite's area, weight and perimeter and numbers and draws the special
        /// shapes. The list is rebuilt on every call, so the shape counter restarts and the first
        /// special shape is group 1 each time.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<GlassReportDataItem> GetGlassData()
        {
            // As in every guarded getter, the check comes before any row is built, so no sample
            // object is created when the check throws.
            ThrowIfNotDesignTime();
            // The rows are listed unsorted. ElevationSortOrder carries the order reports should
            // group by: SF1 = 1, SF2 = 2, CW1 = 3, SF3 = 4.
            var result = new List<GlassReportDataItem> {
                new(
                    "CW1",
                    "West Wall Floors 1-3",
                    "662aa27e9f797bf53c0b9541",
                    "6mm Clear AN Solarban 60 #2 + 6mm Clear AN Solarban 60 #4 + 6mm Clear AN [1-3/4\" OA]",
                    false)
                {
                    // Width and Height are in inches. Area, Weight and Perimeter are left unset
                    // here and filled in by the loop below.
                    Width = 31.0674, Height = 84.374, Quantity = 2, ProductLabel = "AN/AN/AN", ProductColor = "Gray-blue", ProductPanes = 2, Supplier = "Vitro", ProductThickness = 1.75, LocationCode = "g1p1", MinimumBlockArea = 3, ProductGlassTypeName = "Tempered", ProductPricePerSquareUnit = 6.50m,
                    ElevationSortOrder = 3
                },
                new(
                    "CW1",
                    "West Wall Floors 1-3",
                    "662aa27e9f797bf53c0b9541",
                    "6mm Clear AN Solarban 60 #2 + 6mm Clear AN Solarban 60 #4 + 6mm Clear AN [1-3/4\" OA]",
                    false)
                {
                    Width = 31.0675, Height = 42, Quantity = 2, ProductLabel = "AN/AN/AN", ProductColor = "Gray-blue", ProductPanes = 2, Supplier = "Vitro", ProductThickness = 1.75, LocationCode = "g2p1", MinimumBlockArea = 3, ProductGlassTypeName = "Tempered", ProductPricePerSquareUnit = 6.50m,
                    ElevationSortOrder = 3
                },
                new(
                    "SF1",
                    "1st Floor Lobby",
                    "662aa27e9f797bf53c0b9541",
                    "6mm Clear AN Solarban 60 #2 + 6mm Clear AN Solarban 60 #4 + 6mm Clear AN [1-3/4\" OA]",
                    false)
                {
                    Width = 31.0675, Height = 63.9375, Quantity = 1, ProductLabel = "AN/AN/AN", ProductColor = "Gray-blue", ProductPanes = 2, Supplier = "Vitro", ProductThickness = 1.75, LocationCode = "g1p1", MinimumBlockArea = 3, ProductGlassTypeName = "Tempered", ProductPricePerSquareUnit = 6.50m,
                    ElevationSortOrder = 1
                },
                new(
                    "SF1",
                    "1st Floor Lobby",
                    "662aa27e9f797bf53c0b9542",
                    "Spandrel",
                    false)
                {
                    Width = 31.0675, Height = 24.625, Quantity = 1, ProductLabel = "Span", ProductColor = "Gray", ProductPanes = 2, Supplier = "Vitro", ProductThickness = 1, LocationCode = "g1p2", MinimumBlockArea = 3, ProductGlassTypeName = "Spandrel", ProductPricePerSquareUnit = 4m,
                    ElevationSortOrder = 1
                },
                new(
                    "SF1",
                    "1st Floor Lobby",
                    "662aa27e9f797bf53c0b9541",
                    "6mm Clear AN Solarban 60 #2 + 6mm Clear AN Solarban 60 #4 + 6mm Clear AN [1-3/4\" OA]",
                    false)
                {
                    Width = 31.0675, Height = 63.9375, Quantity = 1, ProductLabel = "AN/AN/AN", ProductColor = "Gray-blue", ProductPanes = 2, Supplier = "Vitro", ProductThickness = 1.75, LocationCode = "g1p2", MinimumBlockArea = 3, ProductGlassTypeName = "Tempered", ProductPricePerSquareUnit = 6.50m,
                    IsDoorGlass = true, ElevationSortOrder = 1
                },
                new(
                    "SF3",
                    "One Grouped Glass Row",
                    "662aa27e9f797bf53c0b9541",
                    "6mm Clear AN Solarban 60 #2 + 6mm Clear AN Solarban 60 #4 + 6mm Clear AN [1-3/4\" OA]",
                    false)
                {
                    Width = 31.0675, Height = 63.9375, Quantity = 1, ProductLabel = "AN/AN/AN", ProductColor = "Gray-blue", ProductPanes = 2, Supplier = "Vitro", ProductThickness = 1.75, LocationCode = "g1p1", MinimumBlockArea = 3, ProductGlassTypeName = "Tempered", ProductPricePerSquareUnit = 6.50m,
                    ElevationSortOrder = 4
                },
                new(
                    "SF3",
                    "One Grouped Glass Row",
                    "662aa27e9f797bf53c0b9541",
                    "6mm Clear AN Solarban 60 #2 + 6mm Clear AN Solarban 60 #4 + 6mm Clear AN [1-3/4\" OA]",
                    false)
                {
                    Width = 31.0675, Height = 63.9375, Quantity = 1, ProductLabel = "AN/AN/AN", ProductColor = "Gray-blue", ProductPanes = 2, Supplier = "Vitro", ProductThickness = 1.75, LocationCode = "g1p2", MinimumBlockArea = 3, ProductGlassTypeName = "Tempered", ProductPricePerSquareUnit = 6.50m,
                    ElevationSortOrder = 4
                },
                new(
                    "SF2",
                    "SF2",
                    "662aa27e9f797bf53c0b9541",
                    "6mm Clear AN Solarban 60 #2 + 6mm Clear AN Solarban 60 #4 + 6mm Clear AN [1-3/4\" OA]",
                    false)
                {
                    Width = 31.0675, Height = 63.9375, Quantity = 1, ProductLabel = "AN/AN/AN", ProductColor = "Gray-blue", ProductPanes = 2, Supplier = "Vitro", ProductThickness = 1.75, LocationCode = "g1p3", MinimumBlockArea = 3, ProductGlassTypeName = "Tempered", ProductPricePerSquareUnit = 6.50m,
                    ElevationSortOrder = 2
                },
                new(
                    "SF2",
                    "SF2",
                    "662aa27e9f797bf53c0b9541",
                    "6mm Clear AN Solarban 60 #2 + 6mm Clear AN Solarban 60 #4 + 6mm Clear AN [1-3/4\" OA]",
                    false)
                {
                    Width = 31.0675, Height = 63.9375, Quantity = 1, ProductLabel = "AN/AN/AN", ProductColor = "Gray-blue", ProductPanes = 2, Supplier = "Vitro", ProductThickness = 1.75, LocationCode = "g1p3", MinimumBlockArea = 3, ProductGlassTypeName = "Tempered", ProductPricePerSquareUnit = 6.50m,
                    ElevationSortOrder = 2, IsSpecialShape = true, ShapeGroup= 1, XData = new() {["L-Side"] = 63.9375, ["R-Side"] = 57}
                },
                new(
                    "SF2",
                    "SF2",
                    "662aa27e9f797bf53c0b9543",
                    "Sun Gaurd SNE 50",
                    false)
                {
                    Width = 31.0675, Height = 63.9375, Quantity = 4, ProductLabel = "SG50", ProductColor = "Clear", ProductPanes = 2, Supplier = "Gaurdian", ProductThickness = 1, LocationCode = "g1p4", MinimumBlockArea = 3, ProductGlassTypeName = "Tempered", ProductPricePerSquareUnit = 5.25m,
                    ElevationSortOrder = 2
                },

            };
            // Counter for special shapes. It runs in list order, so the first special-shape lite
            // gets group 1 and later ones 2, 3 and so on.
            var shapeGroup = 0;
            // List.ForEach visits items in index order, which is what ties ShapeGroup to list
            // position. Quantity is not applied, so Area, Weight and Perimeter describe one lite.
            // For example, the SF2 row with Quantity 4 still reports about 13.79 sq ft and 90.2
            // lb, and CW1's first lite, 31.0674 × 84.374, gives about 18.20 sq ft and 119.0 lb.
            result.ForEach(l =>
            {
                // Inches squared divided by 144 gives square feet. For example, 31.0675 × 63.9375
                // / 144 ≈ 13.79 sq ft.
                l.Area = l.Width * l.Height / 144.0; // sqft
                // The weight assumes every lite is 1/4" glass, whatever its ProductThickness. For
                // example, 4 × 13.79 × 1.635 ≈ 90.2 lb.
                l.Weight = 4 * l.Area * LB_PER_SQFT_OF_1_8TH_INCH_GLASS; // 1/4" is 4 times as heavy as 1/8".
                // For example, 2 × 31.0675 + 2 × 63.9375 = 190.01 inches.
                l.Perimeter = l.Width * 2 + l.Height * 2; // inches

                // Only special shapes get a group number and an SVG drawing. Rectangles keep
                // ShapeGroup as set in the initializer and leave Drawing unset.
                if (l.IsSpecialShape)
                {
                    // This overwrites any ShapeGroup given in the initializer, so the groups
                    // always come from list order.
                    l.ShapeGroup = ++shapeGroup;
                    // The transform flips the y axis and shifts by the height, which puts the
                    // origin at the bottom-left as the outline points expect. The 2 added to the
                    // canvas size leaves room for the 1-unit stroke. The path coordinates are
                    // literal numbers and do not follow the lite's Width or Height.
                    l.Drawing = FormattableString.Invariant(
$"""
<svg height="{l.Height + 2}" width="{l.Width + 2}">
  <g transform="matrix(1 0 0 -1 0 {l.Height})">
    <path d="M 0 0 L 31.0675 0 L 31.0675 57 L 0 63 z" stroke="black" stroke-width="1" fill="transparent" />
  </g>
</svg>
""");
                }
            });
            return result;
        }

        /// <summary>
        /// Produces one outline per glass row, ten in all, in the glass list's order. Rows that
        /// share an elevation mark and size, such as the two SF3 lites, each get their own outline.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public IReadOnlyList<GlassLiteOutline> GetGlassLiteOutlines()
        {
            // The check here runs before GetGlassData repeats it, so a call that is refused fails
            // before any glass row is built.
            ThrowIfNotDesignTime();
            // Goes through GetGlassData so that ShapeGroup has already been numbered before
            // outlines are made. Each call builds a fresh glass list.
            return GetGlassData().Select(ToDesignTimeOutline).ToList();
        }

        /// <summary>
        /// Both branches place the origin at the bottom-left corner and list the points
        /// counter-clockwise.
        /// </summary>
        private static GlassLiteOutline ToDesignTimeOutline(GlassReportDataItem lite)
        {
            // When XData has no "R-Side" key, the quad branch falls back to Height and gives the
            // same four corners as a rectangle. The "L-Side" entry is never read; the left side
            // always uses Height.
            IReadOnlyList<GlassPoint2D> contour;
            // A special shape with no XData falls through to a plain rectangle.
            if (lite.IsSpecialShape && lite.XData != null)
            {
                // A four-corner quad where the right side is shorter than the height (XData["R-Side"]).
                double rightSide = lite.XData.TryGetValue("R-Side", out double r) ? r : lite.Height;
                // Points run bottom-left, bottom-right, top-right (at R-Side), top-left (at
                // Height). For the SF2 shape that is (0,0), (31.0675,0), (31.0675,57),
                // (0,63.9375).
                contour =
                [
                    new GlassPoint2D(0, 0),
                    new GlassPoint2D(lite.Width, 0),
                    new GlassPoint2D(lite.Width, rightSide),
                    new GlassPoint2D(0, lite.Height)
                ];
            }
            else
            {
                // Any lite without both IsSpecialShape and XData lands here, which is nine of the
                // ten sample lites.
                contour = GlassLiteOutlines.Rectangle(lite.Width, lite.Height);
            }

            // Several lites share mark, location code and product id; the two SF2 lites at g1p3
            // are an example. Those three values alone therefore do not single out a lite.
            // ShapeGroup is copied as GetGlassData left it, which is 1 on the special shape.
            return new GlassLiteOutline(
                lite.ElevationMark,
                lite.LocationCode,
                lite.ProductId,
                lite.ShapeGroup,
                contour);
        }

        /// <summary>
        /// Four elevations: three standard (CW1, SF1, SF2) and the D1 punched opening. The
        /// constructor and GetOperableWindows index into this shared list, so removing an item from
        /// the returned list shifts those positions. With fewer than four items, the next
        /// instance's constructor throws ArgumentOutOfRangeException at elevations[3].
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<ElevationReportDataItem> GetElevations()
        {
            ThrowIfNotDesignTime();
            // Returns the shared static list itself, not a copy.
            return elevations;
        }

        /// <summary>
        /// Fifteen rows in the order the constructor built them: one on CW1, two on SF1, ten on SF2
        /// and the two door packages on D1.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<ElevationPartReportDataItem> GetElevationParts()
        {
            ThrowIfNotDesignTime();
            // The list itself, not a copy, so an Add or Remove on the result changes what the
            // filtered methods below return on this instance.
            return elevationParts;
        }

        /// <summary>
        /// ElevationId is compared with ==, an exact ordinal match, and each call returns a new
        /// list. The SF2 elevation's id matches ten rows and the CW1 id matches one.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<ElevationPartReportDataItem> GetElevationParts(string elevationId)
        {
            // The guard runs before the null check, so when the guard throws, a null id raises
            // RuntimeDataSourceRequiredException rather than ArgumentNullException.
            ThrowIfNotDesignTime();

            // A null id throws here. GetEntranceParts instead returns an empty list for null or
            // empty ids.
            if (elevationId is null)
            {
                throw new ArgumentNullException(nameof(elevationId));
            }

            // An id that matches no row gives an empty list, not an exception.
            return elevationParts
                .Where(
                    e => e.ElevationId == elevationId)
                .ToList();
        }

        /// <summary>
        /// Same contract as the filtered GetElevationParts overload: a null id throws, an unknown
        /// id gives an empty list, and the result is a new list built from this instance's rows.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<ElevationPartReportDataItem> GetElevationPartsExcludingEntrances(string elevationId)
        {
            ThrowIfNotDesignTime();

            if (elevationId is null)
            {
                throw new ArgumentNullException(nameof(elevationId));
            }

            // In this sample data this returns the same rows as GetElevationParts(elevationId).
            return elevationParts
                .Where(
                    e => e.ElevationId == elevationId)
                .ToList();
        }

        /// <summary>
        /// Returns this instance's 42 cut rows as built, cleanup cuts and drops included.
        /// GetLabelData leaves out the ten cleanup and drop rows and labels the remaining 32.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<OptimizedCutReportListItem> GetOptimizedCuts()
        {
            ThrowIfNotDesignTime();
            return optimizedCuts;
        }

        /// <summary>
        /// Six rows, two on CW1 and four on SF1, built new on each call. The last two rows are
        /// identical, both with null glass texts. The height 42f widens exactly to the double 42.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<OperableWindowReportDataItem> GetOperableWindows()
        {
            ThrowIfNotDesignTime();

            // The rows are tied to elevations by position: elevations[0] is CW1 and elevations[1]
            // is SF1. The null label and type values exercise how reports handle missing text.
            return new List<OperableWindowReportDataItem>()
            {
                new OperableWindowReportDataItem(
                    "A1200 Series Insulated Double Hung - Black",
                    "OPWIN",
                    35.5,
                    42.125,
                    1,
                    elevations[0].Id,
                    elevations[0].Mark,
                    elevations[0].Description,
                    "glass description",
                    "showlabel",
                    "glasstype"
                ),
                new OperableWindowReportDataItem(
                    "A1100 Series Insulated Sliding - Black",
                    "OPWIN",
                    36.5,
                    42f,
                    1,
                    elevations[0].Id,
                    elevations[0].Mark,
                    elevations[0].Description,
                    "glass description",
                    "showlabel",
                    "glasstype"
                ),
                new OperableWindowReportDataItem(
                    "A1200 Series Insulated Double Hung - Black",
                    "OPWIN",
                    35.5,
                    42.125,
                    1,
                    elevations[1].Id,
                    elevations[1].Mark,
                    elevations[1].Description,
                    "glass description",
                    "showlabel",
                    "glasstype"),
                new OperableWindowReportDataItem(
                    "B1300 Series Insulated Casement - Black",
                    null,
                    26,
                    62.25,
                    1,
                    elevations[1].Id,
                    elevations[1].Mark,
                    elevations[1].Description,
                    "glass description",
                    "showlabel",
                    "glasstype"),
                new OperableWindowReportDataItem(
                    "B1300 Series Insulated Casement - Black",
                    null,
                    26,
                    62.25,
                    1,
                    elevations[1].Id,
                    elevations[1].Mark,
                    elevations[1].Description,
                    null,
                    null,
                    null),
                new OperableWindowReportDataItem(
                    "B1300 Series Insulated Casement - Black",
                    null,
                    26,
                    62.25,
                    1,
                    elevations[1].Id,
                    elevations[1].Mark,
                    elevations[1].Description,
                    null,
                    null,
                    null)
            };
        }

        /// <summary>
        /// Builds cut labels from this instance's optimized cuts under default label settings. It
        /// adds an optional legend, then one label per real cut with its fields chosen by label
        /// size. For example, the first 168001 stock's cuts 1 and 2 have no cut label, so their
        /// labels get an empty string, and their parent component stays null.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<LabelReportDataItem> GetLabelData()
        {
            ThrowIfNotDesignTime();

            // Created with its defaults and never changed here, so the label size, the legend
            // switch and every field choice come from those defaults alone.
            var labelSettings = new LabelReportSettings();
            // Small labels fill fields 1 to 5 and large labels fill fields 1 to 11, each taken
            // from the matching setting.
            bool isSmallLabel = labelSettings.SelectedSize == LabelSize.Small;

            // Measurements on the sample labels are formatted as fractions without decimal
            // rounding.
            bool applyDecimalRoundingInFormatter = false;
            // The same format string and rounding flag go to the mitering text and to every field
            // call below, so measurements on a label and its mitering text are formatted alike.
            string fractionFormat = "Fractional";

            var labels = new List<LabelReportDataItem>();
            // Every label shows the same 0.125 allowance, formatted as a fraction with a leading
            // "+".
            string mitering = $"+{MeasurementFormatters.FormatMeasurement(0.125, applyDecimalRoundingInFormatter, fractionFormat)}";

            // The legend label, when enabled, goes first so it prints ahead of every cut label.
            if (labelSettings.PrintLabelLegend)
            {
                // The legend gets the same settings and size flag that the cut labels below use.
                var legendLabel = LabelFieldHelper.CreateLegendLabel(labelSettings, isSmallLabel, null);
                labels.Add(legendLabel);
            }

            // Drops and cleanup cuts are not real pieces to mark, so they get no label.
            var optimizedCutsInDesignTimeData = optimizedCuts.Where(c => !c.IsDrop && !c.CutIsForCleanup).ToList();

            // Iterates the filtered copy in the constructor's order, so the labels come out
            // grouped by part and stock just as the cuts are listed. Removing rows from
            // optimizedCuts after this point would not affect the copy being read.
            foreach (var cut in optimizedCutsInDesignTimeData)
            {
                // The code shown beside each label joins the stock and cut numbers; stock 2, cut 5
                // gives "V2#5".
                var label = new LabelReportDataItem(
                    cut.PartNumber,
                    cut.DisplayPartNumber,
                    cut.FullPartNumber,
                    cut.PartDescription,
                    cut.CutLength,
                    cut.CutLabel ?? string.Empty,
                    cut.ParentComponent,
                    cut.ElevationMark,
                    cut.ElevationName,
                    cut.FinishName,
                    cut.StockNumber,
                    cut.StocksRequired,
                    "CALVOBEX San Diego Campus",
                    $"V{cut.StockNumber}#{cut.CutNumber}",
                    cut.CutNumber,
                    mitering,
                    "45° / 90°");

                // Each field number must match its setting's slot. Passing LargeField3 as field 4,
                // for example, would put that value in the wrong place on the label.
                if (isSmallLabel)
                {
                    LabelFieldHelper.PopulateLabelField(label, 1, labelSettings.SmallField1,
                        applyDecimalRoundingInFormatter, fractionFormat);
                    LabelFieldHelper.PopulateLabelField(label, 2, labelSettings.SmallField2,
                        applyDecimalRoundingInFormatter, fractionFormat);
                    LabelFieldHelper.PopulateLabelField(label, 3, labelSettings.SmallField3,
                        applyDecimalRoundingInFormatter, fractionFormat);
                    LabelFieldHelper.PopulateLabelField(label, 4, labelSettings.SmallField4,
                        applyDecimalRoundingInFormatter, fractionFormat);
                    LabelFieldHelper.PopulateLabelField(label, 5, labelSettings.SmallField5,
                        applyDecimalRoundingInFormatter, fractionFormat);
                }
                else
                {
                    // Large labels fill fields 1 to 5 from the Large settings rather than the
                    // Small ones, so the two sizes can show different data in the same position.
                    LabelFieldHelper.PopulateLabelField(label, 1, labelSettings.LargeField1,
                        applyDecimalRoundingInFormatter, fractionFormat);
                    LabelFieldHelper.PopulateLabelField(label, 2, labelSettings.LargeField2,
                        applyDecimalRoundingInFormatter, fractionFormat);
                    LabelFieldHelper.PopulateLabelField(label, 3, labelSettings.LargeField3,
                        applyDecimalRoundingInFormatter, fractionFormat);
                    LabelFieldHelper.PopulateLabelField(label, 4, labelSettings.LargeField4,
                        applyDecimalRoundingInFormatter, fractionFormat);
                    LabelFieldHelper.PopulateLabelField(label, 5, labelSettings.LargeField5,
                        applyDecimalRoundingInFormatter, fractionFormat);
                    LabelFieldHelper.PopulateLabelField(label, 6, labelSettings.LargeField6,
                        applyDecimalRoundingInFormatter, fractionFormat);
                    LabelFieldHelper.PopulateLabelField(label, 7, labelSettings.LargeField7,
                        applyDecimalRoundingInFormatter, fractionFormat);
                    LabelFieldHelper.PopulateLabelField(label, 8, labelSettings.LargeField8,
                        applyDecimalRoundingInFormatter, fractionFormat);
                    LabelFieldHelper.PopulateLabelField(label, 9, labelSettings.LargeField9,
                        applyDecimalRoundingInFormatter, fractionFormat);
                    LabelFieldHelper.PopulateLabelField(label, 10, labelSettings.LargeField10,
                        applyDecimalRoundingInFormatter, fractionFormat);
                    LabelFieldHelper.PopulateLabelField(label, 11, labelSettings.LargeField11,
                        applyDecimalRoundingInFormatter, fractionFormat);
                }

                // Added only after all of its fields are filled, so every label in the list is
                // complete.
                labels.Add(label);
            }

            // With the sample cuts this holds 32 cut labels, preceded by one legend label when
            // PrintLabelLegend is on.
            return labels;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<GlassLabelReportDataItem> GetGlassLabelData()
        {
            // Unlike the other members, this one has no design-time guard. It returns only the
            // legend label, or an empty list when the legend is off.
            var labelSettings = new GlassLabelReportSettings();
            // Glass labels read their own settings type, so their size is chosen apart from the
            // cut-label settings used in GetLabelData.
            bool isSmallLabel = labelSettings.SelectedSize == LabelSize.Small;

            var labels = new List<GlassLabelReportDataItem>();

            if (labelSettings.PrintLabelLegend)
            {
                // Unlike the cut-label legend call, this helper takes only the settings and the
                // size flag.
                var legendLabel = GlassLabelFieldHelper.CreateLegendLabel(labelSettings, isSmallLabel);
                labels.Add(legendLabel);
            }

            return labels;
        }

        /// <summary>
        /// Ten fixed rows, five on SF1 and five on SF2. They cover five kinds of LaborApplication
        /// and all four categories: five fabrication, two installation, two glazing and one misc.
        /// The decimal argument is the same within each category: 40 for fabrication, 45 for
        /// installation, 46 for glazing and 47 for misc.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<LaborReportDataItem> GetLabor()
        {
            ThrowIfNotDesignTime();

            // The hours and rates are set by hand and not derived from the elevations.
            // ElevationSortOrder 0 marks SF1 rows and 1 marks SF2 rows.
            return new List<LaborReportDataItem>
            {
                new LaborReportDataItem(
                    "Measuring time",
                    LaborCategory.Fabrication,
                    LaborApplication.PerElevation,
                    30,
                    "SF1",
                    null,
                    1,
                    1,
                    40m,
                    null) { ElevationSortOrder = 0 },
                new LaborReportDataItem(
                    "Measuring time",
                    LaborCategory.Fabrication,
                    LaborApplication.PerElevation,
                    40,
                    "SF2",
                    null,
                    2,
                    2,
                    40m,
                    null) { ElevationSortOrder = 1 },
                new LaborReportDataItem(
                    "Cut time",
                    LaborCategory.Fabrication,
                    LaborApplication.PerCut,
                    321.5,
                    "SF2",
                    null,
                    2,
                    2,
                    40m,
                    null) { ElevationSortOrder = 1 },
                new LaborReportDataItem(
                    "Door Prep",
                    LaborCategory.Fabrication,
                    LaborApplication.PerDoorLeaf,
                    50,
                    "SF1",
                    null,
                    1,
                    1,
                    40m,
                    null) { ElevationSortOrder = 0 },
                new LaborReportDataItem(
                    "Door Prep",
                    LaborCategory.Fabrication,
                    LaborApplication.PerDoorLeaf,
                    100,
                    "SF2",
                    null,
                    2,
                    2,
                    40m,
                    null) { ElevationSortOrder = 1 },
                new LaborReportDataItem(
                    "Door Install",
                    LaborCategory.Installation,
                    LaborApplication.PerDoorLeaf,
                    25,
                    "SF1",
                    null,
                    1,
                    1,
                    45m,
                    null) { ElevationSortOrder = 0 },
                new LaborReportDataItem(
                    "Entrance Framing",
                    LaborCategory.Installation,
                    LaborApplication.PerEntrance,
                    35.0,
                    "SF1",
                    null,
                    1,
                    1,
                    45m,
                    null) { ElevationSortOrder = 0 },
                new LaborReportDataItem(
                    "Glazing per lite",
                    LaborCategory.Glazing,
                    LaborApplication.PerGlazierPerLite,
                    240,
                    "SF1",
                    null,
                    1,
                    1,
                    46m,
                    null) { ElevationSortOrder = 0 },
                new LaborReportDataItem(
                    "Glazing per lite",
                    LaborCategory.Glazing,
                    LaborApplication.PerGlazierPerLite,
                    360,
                    "SF2",
                    null,
                    2,
                    2,
                    46m,
                    null) { ElevationSortOrder = 1 },
                new LaborReportDataItem(
                    "Random stuff",
                    LaborCategory.Misc,
                    LaborApplication.PerElevation,
                    300,
                    "SF2",
                    null,
                    2,
                    2,
                    47m,
                    null) { ElevationSortOrder = 1 }
            };
        }

        /// <summary>
        /// Builds four stock rows through AddStock: 168001 with quantity 4, 168002 with 1, 12222
        /// with 4, and 168001 again with 1 and fromInventory set. The same part thus appears once
        /// with fromInventory false and once with it true.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<StockReportDataItem> GetStocks()
        {
            ThrowIfNotDesignTime();

            var stocks = new List<StockReportDataItem>();

            // ToDictionary throws ArgumentException if two parts share a PartNumber. Lookups must
            // use the PartNumber value, such as "168001" and not a display form, and a key not
            // present throws KeyNotFoundException.
            var partsByPartNumber = _parts.ToDictionary(p => p.PartNumber);
            // Every stock row gets this finish instead of the part's FinishName, which is "Black"
            // for every catalog part.
            const string finishName = "Drk Bronze";

            // The 168001 mullion carries Length 291, so AddStock's length check passes.
            AddStock(stocks, partsByPartNumber["168001"], finishName, 4);
            AddStock(stocks, partsByPartNumber["168002"], finishName, 1);
            // The key is "12222", the PartNumber, not the displayed "12-222"; the display form
            // would throw KeyNotFoundException.
            AddStock(stocks, partsByPartNumber["12222"], finishName, 4);
            // Named so the boolean reads clearly; the other three calls take the default false.
            AddStock(stocks, partsByPartNumber["168001"], finishName, 1, fromInventory: true);

            // A new list on every call, in the order of the four AddStock calls.
            return stocks;
        }

        /// <summary>
        /// Three rows with literal figures. Within each row, the decimal after the ratio is the
        /// count times the length figure before the ratio: 1 × 48 = 48, 2 × 48 = 96 and 4 × 235 =
        /// 940. Likewise, the last price figure is the count times the one before it: 9.21 × 2 =
        /// 18.42 and 9.21 × 4 = 36.84.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<FinalPartsReportDataItem> GetFinalParts()
        {
            ThrowIfNotDesignTime();

            // The decimal fractions are written out in full so that reports show the exact derived
            // ratios, for example 50 / 48 = 1.0416… and 235 / 291 = 0.8075….
            return new List<FinalPartsReportDataItem>()
            {
                new FinalPartsReportDataItem(
                    32,
                    0,
                    "FPN1",
                    "FPN-1",
                    "Z",
                    "FPN-1Z",
                    null,
                    "1600 L-R Wall 5-3/4in. System - 2-1/2 x 3-13/16 Mullion",
                    "Drk Bronze",
                    "finishId",
                    "Screws",
                    null,
                    1.0,
                    50,
                    1,
                    48,
                    1.0416666666666666666666666667m,
                    48m,
                    33.333333333333333333333333334m,
                    9.21,
                    9.21,
                    true,
                    "Generated"
                    ),
                new FinalPartsReportDataItem(
                    7222,
                    1,
                    "FPN2",
                    "FPN-2",
                    "Z",
                    "FPN-2Z",
                    null,
                    "This is a test part",
                    "Drk Bronze",
                    "finishId",
                    "Gasket",
                    6000.0,
                    1.0,
                    1,
                    2,
                    48,
                    0.096m,
                    96m,
                    0m,
                    9.21,
                    18.42,
                    true,
                    "Generated"
                    ),
                new FinalPartsReportDataItem(
                    4,
                    2,
                    "FULLPARTNO3",
                    "FULL-PART-NO-3",
                    "Z",
                    "FULL-PART-NO-3Z",
                    null,
                    "Another description",
                    "Drk Bronze",
                    "finishId",
                    "Extrusion",
                    291.0,
                    1.0,
                    1,
                    4,
                    235,
                    0.8075601374570446735395189003m,
                    940m,
                    0m,
                    9.21,
                    36.84,
                    true,
                    "Generated"
                    ),
            };
        }

        /// <summary>
        /// Adds one stock row. Only parts with a Length qualify. The suffix and alternate part
        /// number are placeholder text rather than values taken from the part.
        /// </summary>
        static void AddStock(List<StockReportDataItem> stocks, Part part, string finishName, int quantity, bool fromInventory = false)
        {
            // This checks up front so the failure names the cause, instead of failing later on
            // Length!.Value.
            if (part.Length == null)
            {
                // nameof yields the text "part.Length", so the message names the argument and
                // property. Any of the five Count parts in the catalog would reach this throw.
                throw new InvalidOperationException($"{nameof(part)}.{nameof(part.Length)} must not be null. Is this an extrusion with a length?");
            }

            // Price, multiplier, length and description come from the catalog part, so changing a
            // catalog entry changes these stock rows too. Length!.Value cannot throw here because
            // of the check above.
            stocks.Add(new StockReportDataItem(
                quantity,
                part.Id,
                part.DisplayPartNumber,
                part.PartNumber,
                @"<PartSuffix>",
                "<AltPartNumber>",
                part.Description,
                part.Type,
                part.PricePerPackage,
                part.Multiplier,
                part.Length!.Value,
                finishName,
                fromInventory));
        }

        /// <summary>
        /// Two fixed charges totalling 500 + 200 = 700, the same amount GetJobSummaryData passes as
        /// OutsideCostsBase.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<MiscChargeReportDataItem> GetMiscCharges()
        {
            ThrowIfNotDesignTime();

            return new List<MiscChargeReportDataItem>()
            {
                new MiscChargeReportDataItem("Crane Rental", 500m),
                new MiscChargeReportDataItem("Generator Rental", 200m)
            };
        }

        /// <summary>
        /// Two adjustments totalling 250 + 180 = 430, each carrying a category string, "Labor" or
        /// "Glass".
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<MarkupAdjustmentReportDataItem> GetMarkupAdjustments()
        {
            ThrowIfNotDesignTime();

            return new List<MarkupAdjustmentReportDataItem>()
            {
                new MarkupAdjustmentReportDataItem("One-time trip", 250m, "Labor"),
                new MarkupAdjustmentReportDataItem("Special glass", 180m, "Glass")
            };
        }

        /// <summary>
        /// Runs fixed cost bases through MarkupCalculator and maps the results into one summary
        /// row. The material bases total 34,876.65 and the four labor bases total 10. The two
        /// toggle arguments reach MarkupReportToggles.Apply unchanged, null included.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<JobReportDataItem> GetJobSummaryData(
            bool? doNotTaxMarkupAmount = null,
            bool? doNotMarkupSurchargeAmount = null,
            bool? showMarkupValues = null)
        {
            ThrowIfNotDesignTime();

            // Every rate is 0.1, or 10%, except outside-costs markup at 0. These are the settings
            // the toggles and the calculator read.
            var markup = new FendeVio.CommonModels.MarkupSummary
            {
                MetalAndMiscMarkupRate = 0.1m,
                MetalSurchargeRate = 0.1m,
                GlassMarkupRate = 0.1m,
                GlassSurchargeRate = 0.1m,
                LaborMarkupRate = 0.1m,
                LaborTaxRate = 0.1m,
                MaterialTaxRate = 0.1m,
                OutsideCostsTaxRate = 0.1m,
                OutsideCostsMarkupRate = 0m
            };
            // The toggles change the markup settings in place, so they must run before Calculate
            // reads those settings.
            MarkupReportToggles.Apply(markup, doNotTaxMarkupAmount, doNotMarkupSurchargeAmount);
            // The labor bases of 1 to 4 keep the labor figures small and easy to tell apart on the
            // designed report.
            var computed = new MarkupCalculator().Calculate(
                markup,
                new MarkupInputs
                {
                    StockMaterialBase = 15_344.21m,
                    DoorMaterialBase = 9_750m,
                    MiscMaterialBase = 4_670.58m,
                    GlassMaterialBase = 5_111.86m,
                    FabricationBase = 1m,
                    InstallationBase = 2m,
                    GlazingBase = 3m,
                    MiscLaborBase = 4m,
                    OutsideCostsBase = 700m
                });
            // Sell lines are used only when showMarkupValues is true. Both null and false fall
            // back to the computed cost figures.
            var sell = showMarkupValues == true
                ? FinalSummarySellLines.From(computed)
                : null;

            // One row only. Nine cost fields switch to sell lines when showMarkupValues is true.
            // Surcharges, markups, taxes, AllFramingMaterial and MiscChargesCost always take
            // computed figures, so they do not change with that flag.
            return new List<JobReportDataItem>
            {
                new JobReportDataItem
                {
                    // The rates below repeat the ones given to the calculator, because the report
                    // shows them alongside the amounts. If one is changed, the other must change
                    // too.
                    JobName = "CALVOBEX San Diego Campus",
                    VendorName = "Oldcastle BE",
                    JobNotes = "<Job Notes here>",
                    StockMaterialCost = sell?.Stock ?? computed.StockMaterial,
                    StockSurcharge = computed.StockSurcharge,
                    StockMarkup = computed.StockMarkup,
                    EntranceMaterialCost = sell?.Entrance ?? computed.EntrancesMaterial,
                    EntranceSurcharge = computed.EntrancesSurcharge,
                    EntrancesMarkup = computed.EntrancesMarkup,
                    MiscMaterialCost = sell?.Misc ?? computed.MiscMaterial,
                    MiscMaterialSurcharge = computed.MiscSurcharge,
                    MiscMaterialMarkup = computed.MiscMarkup,
                    GlassMaterialCost = sell?.Glass ?? computed.GlassMaterial,
                    AllFramingMaterial = computed.TotalMetal,
                    FramingSurcharge = computed.MetalSurcharge,
                    FramingMarkup = computed.MetalAndMiscMarkup,
                    GlassSurcharge = computed.GlassSurcharge,
                    GlassMarkup = computed.GlassMarkup,
                    MaterialTax = computed.MaterialTax,
                    AllLabor = sell?.Labor ?? computed.JobLabor,
                    LaborMarkup = computed.LaborMarkup,
                    LaborTax = computed.LaborTax,
                    MiscChargesMarkup = computed.OutsideMarkup,
                    MiscChargesTax = computed.OutsideTax,
                    FramingMarkupRate = 0.1m,
                    FramingSurchargeRate = 0.1m,
                    GlassMarkupRate = 0.1m,
                    GlassSurchargeRate = 0.1m,
                    LaborMarkupRate = 0.1m,
                    LaborTaxRate = 0.1m,
                    MaterialTaxRate = 0.1m,
                    MiscChargesCost = computed.OutsideCosts,
                    MiscChargesTaxRate = 0.1m,
                    MiscChargesMarkupRate = 0m,
                    Fabrication = sell?.Fabrication ?? computed.Fabrication,
                    Installation = sell?.Installation ?? computed.Installation,
                    Glazing = sell?.Glazing ?? computed.Glazing,
                    MiscLabor = sell?.MiscLabor ?? computed.MiscLabor,
                    FabricationMarkup = computed.FabricationMarkup,
                    InstallationMarkup = computed.InstallationMarkup,
                    GlazingMarkup = computed.GlazingMarkup,
                    MiscLaborMarkup = computed.MiscLaborMarkup,
                    EstimatorName = "Jordan Ellis",
                    CompanyName = "ValvoTec",
                    EstimatorEmail = "estimator@valvotec.example",
                    QuoteString = "Q-1234",
                    Perimeter = 400m,
                    Area = 1000m,
                    CostPerSquareFoot = 1000m,
                    PricePerSquareFoot = 1000m,
                    IncludeAreaMetrics = true,
                    IncludeMarkupAndSurchargeTotals = true
                }
            };
        }

        /// <summary>
        /// Returns a one-item list holding the contractor sample sheet. Both toggle arguments pass
        /// through unchanged, null included.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<MarkupSheetDocument> GetContractorMarkupSheet(
            bool? doNotTaxMarkupAmount = null,
            bool? doNotMarkupSurchargeAmount = null)
        {
            ThrowIfNotDesignTime();

            // The false argument gives the contractor version of the sample sheet.
            return new List<MarkupSheetDocument>
            {
                MarkupSheetBuilder.CreateSample(false, doNotTaxMarkupAmount, doNotMarkupSurchargeAmount)
            };
        }

        /// <summary>
        /// Returns a one-item list holding the customer sample sheet. Both toggle arguments pass
        /// through unchanged, null included.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<MarkupSheetDocument> GetCustomerMarkupSheet(
            bool? doNotTaxMarkupAmount = null,
            bool? doNotMarkupSurchargeAmount = null)
        {
            ThrowIfNotDesignTime();

            // The true argument gives the customer version of the sample sheet.
            return new List<MarkupSheetDocument>
            {
                MarkupSheetBuilder.CreateSample(true, doNotTaxMarkupAmount, doNotMarkupSurchargeAmount)
            };
        }

        /// <summary>
        /// Returns a new list of entrances whose ElevationId matches exactly. D1's id gives the
        /// pair entrance and SF1's id the single door; any other id, such as those of CW1 or SF2,
        /// gives an empty list.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<EntranceReportDataItem> GetEntrances(string elevationId)
        {
            ThrowIfNotDesignTime();

            if (elevationId is null)
            {
                throw new ArgumentNullException(nameof(elevationId));
            }

            return entrances
                .Where(
                    e => e.ElevationId == elevationId)
                .ToList();
        }

        /// <summary>
        /// Two rows in declaration order, D1's pair first and then SF1's single door.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<EntranceReportDataItem> GetAllEntrances()
        {
            ThrowIfNotDesignTime();

            // Returns a copy, so callers can change the result without touching the shared list.
            return entrances.ToList();
        }

        /// <summary>
        /// D1's id yields two parts and SF1's id yields one; any other non-empty id gives an empty
        /// list.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<EntrancePartReportDataItem> GetEntranceParts(string elevationId)
        {
            // The guard comes first, so when it throws, the empty-id shortcut below is never
            // reached.
            ThrowIfNotDesignTime();

            // A null or empty id returns an empty list so an unbound subreport still renders,
            // whereas GetEntrances throws on null.
            if (string.IsNullOrEmpty(elevationId))
            {
                // A new empty list each time, so a caller adding to it does not affect later
                // calls.
                return new List<EntrancePartReportDataItem>();
            }

            // Matches on ElevationId only and does not check the entrance number. If two entrances
            // shared an elevation, their parts would come back together.
            return entranceParts
                .Where(
                    e => e.ElevationId == elevationId)
                .ToList();
        }

        /// <summary>
        /// Each elevationId must match an Id in elevations for the per-elevation filters to find
        /// the row. Both entrances use the number "E1", so an entrance is identified by its
        /// elevation together with its number.
        /// </summary>
        static List<EntranceReportDataItem> entrances = new List<EntranceReportDataItem>
        {
            new EntranceReportDataItem
            (
                ElevationId: "elv_662aa27e9f797bf53c0b9546",
                ElevationMark: "D1",
                EntranceMark: "E1",
                Description: "E450 Series Entrance System Pair",
                Width: 72.0,
                Height: 84.0,
                Hand: "Pair",
                Hinge: "Butt Hung",
                Stile: "Narrow",
                Swing: "Outswing",
                Panic: "Concealed Panic",
                Quantity: 2,
                LeafCount: 2
            ),

            new EntranceReportDataItem
            (
                ElevationId: "elv_662aa27e9f797bf53c0b9544",
                ElevationMark: "SF1",
                EntranceMark: "E1",
                Description: "212 Narrow Stile Single RH",
                Width: 36.0,
                Height: 84.0,
                Hand: "Right",
                Hinge: "Butt Hung",
                Stile: "Narrow",
                Swing: "Outswing",
                Panic: "None",
                Quantity: 1,
                LeafCount: 1
            )
        };

        /// <summary>
        /// Rows are tied to entrances by elevation id and entrance number. The last row uses the
        /// overload with a trailing length argument (84).
        /// </summary>
        static List<EntrancePartReportDataItem> entranceParts = new List<EntrancePartReportDataItem>
        {
            new EntrancePartReportDataItem("elv_662aa27e9f797bf53c0b9546", "E1", "DS-1", "Door Stop", 2.0, "Left Door Stop", 2, null),
            new EntrancePartReportDataItem("elv_662aa27e9f797bf53c0b9546", "E1", "AWB1812", "Anti-Walk Block", 4.0, "Per Entrance", 2, null),

            new EntrancePartReportDataItem("elv_662aa27e9f797bf53c0b9544", "E1", "VTLTG", "Glazing Gasket", 1, "Door Leaf", 1, 84)
        };
    }
}
