/*
 * Lays out a framed glazing elevation from its commands and door frames, then turns that layout
 * into job cuts, cut-list items and miscellaneous parts. CreateAll is the entry point. It
 * validates the elevation, clears the per-instance arrays and the elevation's cached output, then
 * runs the Define steps in a fixed order. Each step reads and adjusts the panels, verticals,
 * arches and windows held in elevation.Metadata. Once the layout is final,
 * CopyMetadataObjectToArrays copies it into the fixed-size field arrays before the cut and part
 * steps run. Those arrays and the window counter live on the instance and are reset at the start
 * of each CreateAll call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using FendeVio.Entities;
using FendeVio.Services.Errors;
using System.Text.RegularExpressions;
using log4net;
using FendeVio.Utilities;
using System.Globalization;

namespace FendeVio.Services
{
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("621b5f51-33d5-41c8-bbf1-1d01fbb6750d")]
	[ComVisible(true)]
	[ComDefaultInterface(typeof(INortetroService))]
	public partial class Nortetro : INortetroService
	{ 	
		private readonly ILog logger;
		/// <summary>
		/// Counts the distinct windows seen by CopyMetadataObjectToArrays; each new window takes
		/// the next value as its 1-based Index, so ResetVars must zero it before each run.
		/// </summary>
		int numberOfWindowsInElevation;
		Fract Fract = new Fract();
		CalvobexMath CalvobexMath = new CalvobexMath();
		/// <summary>
		/// The {0} placeholder takes the number of the panel that holds the invalid split.
		/// </summary>
		const string InvalidSplitInPanelErrorMessage = "The elevation contains one or more vertical split mullions in panel {0} that are invalid. Try modifying the splits in the splits tab or adjusting the width of the panel containing a split.";

		/// <summary>
		/// Per-panel arrays are indexed by the 1-based panel number and leave slot 0 unused, so
		/// they hold at most 200 panels.
		/// </summary>
		double[] panelBottomY = new double[200 + 1];
		double[] g_pPanFinalY = new double[200 + 1];
		double[] g_pPanBeginX = new double[200 + 1];
		double[] g_pPanelWidth = new double[200 + 1];
		double[] doorOpeningHeight = new double[200 + 1];
		double[] doorHeaderProfile = new double[200 + 1];
		double[] pPanAngle = new double[200 + 1];
		/// <summary>
		/// Vertical arrays (start and final Y, door jamb flag, sill and head strings) use the
		/// 0-based vertical index v, where vertical v lies between panels v and v+1, so 201 slots
		/// cover up to 200 panels.
		/// </summary>
		double[] pVertStartY = new double[200 + 1];
		double[] pVertFinalY = new double[200 + 1];
		bool[] verticalIsNextToAnEntrance = new bool[200 + 1];
		/// <summary>
		/// Indexed by panel number n; holds the Index of a window that continues past panel n into
		/// the next panel, or 0 when none does.
		/// </summary>
		int[] iVertWindow = new int[200 + 1];
		string[] sStartPass = new string[200 + 1];
		string[] sStartCut = new string[200 + 1];
		string[] sFinalPass = new string[200 + 1];
		string[] sFinalCut = new string[200 + 1];
		/// <summary>
		/// Indexed by [panel number, 1-based position in that panel's GlassHorizontals list], as
		/// filled by CopyMetadataObjectToArrays.
		/// </summary>
		double[,] g_pGlassHorizontalStartY = new double[200 + 1, 200 + 1];
		double[,] g_pGlassHorizontalProfile = new double[200 + 1, 200 + 1];
		bool[,] bHasSplit = new bool[200 + 1, 200 + 1];
		/// <summary>
		/// The split arrays are indexed by [panel number, split CommandIndex]; the Hoz entries
		/// store 1-based positions in the panel's GlassHorizontals, or 0 when the split's
		/// horizontal is not in that list.
		/// </summary>
		int[,] iSplitBottHoz = new int[200 + 1, 200 + 1];
		int[,] iSplitTopHoz = new int[200 + 1, 200 + 1];
		int[,] iHorzSplNum = new int[200 + 1, 200 + 1];
		double[,] pHorzSplHt = new double[200 + 1, 200 + 1];
		/// <summary>
		/// Indexed by window Index, starting at 1.
		/// </summary>
		double[] windowBottomY = new double[200 + 1];
		double[] windowTopY = new double[200 + 1];
		private List<ElevationError> Errors { get; set; } = new List<ElevationError>();
		const int DOOR_FRAME_IS_A_SUBFRAME = 1;
		//Component to Assembly Mapping not found in legacy code yet they had to come from somewhere
		//because these same component ids were in the window project
		private Dictionary<int, string> MiscComponentToAssemblyMap =
			new Dictionary<int, string>
			{
				{ 27, "Head" },
				{ 29, "Horizontal" },
				{ 113, "Horizontal 2" },
				{ 114, "Horizontal 3" },
				{ 28, "Sill" },
				{ 31, "WJamb Left" },
				{ 32, "WJamb Right" },
				{ 30, "Vertical" },
				{ 34, "SubSill" },
				{ 33, "SubHead" }
			};

		private const string MATERIAL_METAL = "metal";
		private const string MATERIAL_DOOR_LEAF = "doorleaf";
		private const string MATERIAL_GLASS = "glass";

		private const int InchesPerFoot = 12;
        private const int SquareInchesPerSquareFoot = 144;
        /// <summary>
        /// Evaluates to 288; CreateCutListItems uses it in place of a part's stock length when its
        /// StockLength is not positive.
        /// </summary>
        private const float DEFAULT_STOCK_LENGTH = 12f * 24f;

		public Nortetro()
			: this(null)
		{

		}

		public Nortetro(ILog logger)
		{
			// A null logger falls back to the log4net logger named Nortetro, so the parameterless
			// constructor always logs somewhere.
			this.logger = logger ?? LogManager.GetLogger("Nortetro");
		}

		public double Radius { get; private set; }
		public double StartAngle { get; private set; }
		public double EndAngle { get; private set; }
		/// <summary>
		/// Set by CreateAll from its argument or a fresh default instance, and read later by
		/// CreateCutListItems for the cleanup cut lengths.
		/// </summary>
		private VendorSettings vendorSettings { get; set; }

		public void CreateAll(Elevation elevation, PartDictionary jobPartsByPartId, VendorSettings vendorSettings = null)
		{
			try
			{
				if (elevation == null)
				{
					throw new ArgumentNullException("elevation");
				}
				// Non-standard elevations, and those with a non-positive quantity, panel count,
				// width or height, return before anything is cleared, so their previous generated
				// output and IsDirty flag stay as they were.
				if (elevation.Type == ElevationType.NonStandard)
				{
					return;
				}
				if (elevation.Frame == null)
				{
					throw new ArgumentException("Invalid elevation--no frame set.");
				}
				if (elevation.Quantity <= 0
					|| elevation.NumberOfPanels <= 0
					|| elevation.OriginalWidth <= 0
					|| elevation.OriginalHeight <= 0)
				{
					return;
				}
				// The settings are kept in a field because CreateCutListItems reads them later
				// without receiving them as a parameter.
				if (vendorSettings == null) //Set default values
				{
					vendorSettings = new VendorSettings();
				}

				this.vendorSettings = vendorSettings;
				// Fields still hold the previous call's results on this instance, so both the
				// arrays and the elevation's generated lists are cleared before any Define step
				// appends to them.
				ResetVars();
				ClearCachedData(elevation);

				// DefineFixedPanelMetadata must come first because it creates the MetaPanel list
				// that every later step indexes by panel number minus 1.
				DefineFixedPanelMetadata(elevation);
				DefineDefaultVerticalAndPanelMetadata(elevation);
				DefineBulkheadMetadata(elevation);
				DefineShortenMetadata(elevation);
				DefineRakeMetadata(elevation);
				DefineHeadCascads(elevation);
				DefineArchHeadLine(elevation);
				DefineVerticals(elevation);
				DefineCaulkJoints(elevation);
				DefineWindows(elevation);
				DefineHorizontals(elevation);
				DefineHorizGlass(elevation);
				DefineSplits(elevation);
				DefineOpenings(elevation);
				DefineGlassStops(elevation);
				// Runs after every Define step shown to change metadata, so the arrays mirror the
				// final layout; it also assigns the window indices.
				CopyMetadataObjectToArrays(elevation.Metadata);
				DefineAdapters(elevation);
				CreateCutParts(elevation, jobPartsByPartId);
				CreateElevationJobCuts(elevation, jobPartsByPartId);
				CreateCutListItems(elevation, jobPartsByPartId);
				CalcTotals(elevation);
				MiscParts(elevation, jobPartsByPartId);
				MiscDoorParts(elevation, jobPartsByPartId);
				MiscDrFrameParts(elevation, jobPartsByPartId);
				elevation.IsDirty = false;
				ShowAnyElevationErrors();
			}
			catch (Exception ex)
			{
				if (logger != null)
				{
					logger.Error(ex.ToString());
				}
				// Capture and Throw rethrow the same exception with its original stack trace after
				// it has been logged.
				ExceptionDispatchInfo.Capture(ex).Throw();
			}
		}

		private static void ClearCachedData(Elevation elevation)
		{
			elevation.Metadata.Clear();
			elevation.GeneratedCutList.Clear();
			elevation.GeneratedMiscParts.Clear();
			elevation.AssemblyCuts.Clear();
			elevation.JobCuts.Clear();
		}

		/// <summary>
		/// Each archtop command whose EndPanel lies within the elevation becomes a MetaArch over
		/// its start and end panels, sized from either a radius or a rise. A non-flat panel range,
		/// a radius smaller than half the span, or a command with neither value stops the whole
		/// method, so later arch commands are not processed.
		/// </summary>
		private void DefineArchHeadLine(Elevation elevation)
		{
			var metaPanels = elevation.Metadata.Panels;
			var metaVerticals = elevation.Metadata.Verticals;

			var archCommands = new List<ElevationCommand>();

			int countArches = 0;
			foreach (ElevationCommand command in elevation.Commands)
			{
				if (command.CommandName == "archtop" && command.EndPanel <= elevation.NumberOfPanels)
				{
					archCommands.Add(command);
				}
			}

			foreach (ElevationCommand command in archCommands)
			{
				countArches++;

				int startPanel = command.Panel;
				int endPanel = command.EndPanel;

				MetaPanel panel1 = metaPanels[startPanel - 1];
				MetaPanel panel2 = metaPanels[endPanel - 1];
				if (!PanelRangeIsFlat(startPanel, endPanel, elevation.Metadata))
				{
					return;
				}

				//The elevation command contains all the information needed, so the legacy approach below checks for radius and height
				double left = metaPanels[startPanel - 1].X - metaVerticals[startPanel - 1].Profile;
				// Left and right are the outer faces of the verticals bounding the arch span;
				// bendSpanWidth is their midpoint X and bendSpanHeight is half the span, e.g. left
				// 0 and right 120 give 60 and 60.
				double right = metaPanels[endPanel - 1].X + metaPanels[endPanel - 1].Width + metaVerticals[endPanel].Profile;
				double bendSpanWidth = (left + right) / 2;
				double bendSpanHeight = (right - left) / 2;
				double arcDepth = Math.Abs(command.Y);
				double radius = Math.Abs(Convert.ToDouble(command.Width));
				double hypoLength;
				// A positive radius takes precedence over the rise: with half-span 60 and radius
				// 100, hypoLength is sqrt(10000 - 3600) = 80 and the rise becomes 20.
				if (radius > 0)
				{
					if (radius < bendSpanHeight)
					{
						ShowError("Arch radius too small!");
						return;
					}
					hypoLength = Math.Sqrt(radius * radius - bendSpanHeight * bendSpanHeight);
					arcDepth = radius - hypoLength;
				}
				else if (arcDepth > 0)
				{
					// With only a rise, the radius follows from the chord: half-span 60 and rise
					// 20 give (3600 + 400) / 40 = 100 and hypoLength 80, matching the radius case.
					radius = (bendSpanHeight * bendSpanHeight + arcDepth * arcDepth) / (2 * arcDepth);
					hypoLength = radius - arcDepth;
				}
				else
				{
					ShowError("You must enter a value for either the Radius, or the Height of the Arch!");
					return;
				}

				// The ratio hypoLength / radius goes through CalvobexMath.Asin to give the start
				// angle, and the end angle is its mirror, Math.PI minus it, so the arc is
				// symmetric about CenterX.
				double cosVal = hypoLength / radius;
				double endAngle = CalvobexMath.Asin(cosVal);

				// The centre sits hypoLength below the start panel's top, so the arc's apex
				// (centre plus radius) lies one rise above that top; a nonzero Alt2 turns on
				// RunHorizontalsUnderArch.
				MetaArch arch = new MetaArch()
				{
					Height = arcDepth,
					StartPanel = startPanel,
					EndPanel = endPanel,
					CenterX = bendSpanWidth,
					CenterY = panel1.TopLeftY - hypoLength,
					Radius = radius,
					StartAngle = endAngle,
					EndAngle = Math.PI - endAngle,
					RunHorizontalsUnderArch = Convert.ToBoolean(Convert.ToInt16(command.Alt2))
				};

				elevation.Metadata.Arches.Add(arch);
			}
		}

		/// <summary>
		/// Splits each job cut whose part is in jobPartsByPartId into pieces no longer than the
		/// usable stock; a job cut whose part is not in the dictionary produces no items.
		/// </summary>
		private void CreateCutListItems(Elevation elevation, PartDictionary jobPartsByPartId)
		{
			var cutListItems = elevation.GeneratedCutList;
			foreach (JobCut jobCut in elevation.JobCuts)
			{
				if (jobPartsByPartId.ContainsKey(jobCut.PartID))
				{
					Part part = jobPartsByPartId[jobCut.PartID];
					var logicalPart = part.GetPriceOrDefault(elevation.FinishColumn);
					//Stock cleanup cuts get deducted from both sides of the part
					double stockCleanupLength = part.DoesNotNeedCleanupCuts ? 0 :
						vendorSettings.StockCleanupCutLengthAtStart + vendorSettings.StockCleanupCutLengthAtEnd;
					// Usable stock is the stock length (or the default) minus both cleanup cuts,
					// e.g. 288 - (0.5 + 0.5) = 287; if this is not positive, the loop makes no
					// items for the cut.
					double availableInStock = (part.StockLength > 0 ? part.StockLength : DEFAULT_STOCK_LENGTH) - stockCleanupLength;

					// LengthY is used only when LengthX is not positive.
					double lengthLeftToCut = jobCut.LengthX > 0 ? jobCut.LengthX : jobCut.LengthY;
					int fragmentCount = 1;

					while (lengthLeftToCut > 0 && availableInStock > 0)
					{
						CutListItem cutListItem = new CutListItem();
						cutListItem.JobId = elevation.JobId;
						cutListItem.ElevationId = elevation.Id;
						cutListItem.PartId = part.PartID;
						cutListItem.AddedBy = "Application";
						// Every fragment carries the elevation quantity; this is not a count of
						// fragments.
						cutListItem.Quantity = jobCut.ElevationQuantity;
						cutListItem.PanelNumber = jobCut.PanelNumber;
						cutListItem.CutLengthNumber = Math.Min(lengthLeftToCut, availableInStock);
						lengthLeftToCut -= cutListItem.CutLengthNumber;
						// A cut that fits in one stock length keeps its label, and longer cuts get
						// numbered suffixes, e.g. a 300 cut with 287 usable becomes A-1 at 287 and
						// A-2 at 13.
						cutListItem.Label = fragmentCount == 1 && lengthLeftToCut <= 0 ? jobCut.Label : string.Format("{0}-{1}", jobCut.Label, fragmentCount);

						cutListItems.Add(cutListItem);
						fragmentCount++;
					}
				}
			}
		}

		/// <summary>
		/// Lowers every panel and vertical top by the top caulk joint. It raises the bottom of
		/// every panel except door panels, and of every vertical except door jambs, by the bottom
		/// joint, so door openings keep their existing bottom Y.
		/// </summary>
		void DefineCaulkJoints(Elevation elevation)
		{
			var metadata = elevation.Metadata;
			var frame = elevation.Frame;

			double bottomCaulkJoint = frame.BottomCaulkJoint;
			double topCaulkJoint = frame.TopCaulkJoint;

			foreach (var panel in metadata.Panels)
			{
				panel.TopCaulkJoint = topCaulkJoint;
				// The top moves down along the slope, so on a rake the vertical drop is the caulk
				// joint scaled by CalvobexMath.Hipo of the slope, not the joint itself.
				panel.TopLeftY -= CalvobexMath.Hipo(panel.Slope) * topCaulkJoint;

				if (!panel.HasDoorFrame)
				{
					panel.Y += bottomCaulkJoint;
					panel.BottomCaulkJoint = bottomCaulkJoint;
				}
			}

			foreach (var vert in metadata.Verticals)
			{
				vert.TopCaulkJoint = topCaulkJoint;
				vert.TopLeftY -= CalvobexMath.Hipo(vert.Slope) * topCaulkJoint;

				if (!vert.IsDoorJamb)
				{
					vert.BottomCaulkJoint = bottomCaulkJoint;
					vert.Y += bottomCaulkJoint;
				}
			}
		}

		private void ShowAnyElevationErrors()
		{
			// Duplicate messages collapse to their first occurrence, and the rest are numbered
			// from 1, each on a new line, e.g. errors A, A, B give "1. A" and "2. B".
			var groupedErrors = Errors.GroupBy(err => err.Message).Select(group => group.First()).ToList();
			if (groupedErrors.Count > 0)
			{
				string errorText = "";
				for (int i = 0; i <= groupedErrors.Count - 1; i++)
				{
					ElevationError err = groupedErrors[i];
					errorText += Environment.NewLine + (i + 1) + ". " + err.Message;
				}
			}
		}

		/// <summary>
		/// Panels are read in order, so a window spanning several panels takes its index from the
		/// first panel that lists it; later panels match it through the HashSet.
		/// </summary>
		private void CopyMetadataObjectToArrays(ElevationMetadata metadata)
		{
			var windows = new HashSet<MetaWindow>();
			for (int panelNumber = 1; panelNumber <= metadata.Panels.Count; panelNumber++)
			{
				var panel = metadata.Panels[panelNumber - 1];
				g_pPanelWidth[panelNumber] = panel.Width;
				g_pPanBeginX[panelNumber] = panel.X;
				g_pPanFinalY[panelNumber] = panel.TopLeftY;
				panelBottomY[panelNumber] = panel.Y;
				pPanAngle[panelNumber] = panel.Slope;
				doorOpeningHeight[panelNumber] = panel.DoorHeight;
				doorHeaderProfile[panelNumber] = panel.DoorHeaderProfile;

				//Panels are assigned their glass horizontals with the PanelNumber property
				var panelHorizontals = panel.GlassHorizontals.Where(h => IsHorizontalType1To4(h)
					&& (h.PanelNumber == 0 || h.PanelNumber == panel.Number)).ToList();
                // Only type 1-4 horizontals that belong to all panels (PanelNumber 0) or to this
                // panel are appended; bHasSplit follows this filtered order, while the profile and
                // Y arrays below follow the unfiltered GlassHorizontals order.
                panel.Horizontals.AddRange(panelHorizontals);
				for (int h = 1; h <= panelHorizontals.Count; h++)
				{
					MetaHorizontal horizontal = panelHorizontals[h - 1];
					bHasSplit[panelNumber, h] = horizontal.HasSplit;
				}
				for (int h = 1; h <= panel.GlassHorizontals.Count; h++)
				{
					MetaHorizontal horizontal = panel.GlassHorizontals[h - 1];
					g_pGlassHorizontalProfile[panelNumber, h] = horizontal.Profile;
					g_pGlassHorizontalStartY[panelNumber, h] = horizontal.Y;
				}

				for (int s = 1; s <= panel.Splits.Count; s++)
				{
					MetaSplit split = panel.Splits[s - 1];
					// IndexOf returns -1 for a horizontal not in GlassHorizontals, and the + 1
					// turns that into 0.
					iSplitBottHoz[panelNumber, split.CommandIndex] = panel.GlassHorizontals.IndexOf(split.BottomHorizontal) + 1;
					iSplitTopHoz[panelNumber, split.CommandIndex] = panel.GlassHorizontals.IndexOf(split.TopHorizontal) + 1;
					iHorzSplNum[panelNumber, split.CommandIndex] = split.Quantity;
					pHorzSplHt[panelNumber, split.CommandIndex] = split.Profile;
				}

				foreach (var window in panel.Windows)
				{
					if (windows.Contains(window))
					{
						// Only panels before the window's EndPanel record it, marking that it
						// continues across the vertical to their right; the end panel itself
						// records nothing.
						if (panelNumber < window.EndPanel)
						{
							iVertWindow[panelNumber] = window.Index;
						}
					}
					else
					{
						numberOfWindowsInElevation++;
						int index = numberOfWindowsInElevation;
						window.Index = index;
						windows.Add(window);

						windowBottomY[index] = window.Y;
						windowTopY[index] = window.TopY;
						if (panelNumber < window.EndPanel)
						{
							iVertWindow[panelNumber] = index;
						}
					}
				}
			}

			// Verticals use their 0-based list position directly as the array index.
			for (int v = 0; v <= metadata.Verticals.Count - 1; v++)
			{
				var vert = metadata.Verticals[v];
				pVertStartY[v] = vert.Y;
				pVertFinalY[v] = vert.TopLeftY;
				verticalIsNextToAnEntrance[v] = vert.IsDoorJamb;

				sStartCut[v] = vert.SillInterrupt;
				sStartPass[v] = vert.SillLine;
				sFinalCut[v] = vert.HeadInterrupt;
				sFinalPass[v] = vert.HeadLine;
			}
		}

        bool IsHorizontalType1To4(MetaHorizontal h)
        {
            // Any other component type, including other kinds of horizontal, returns false.
            switch (h.ComponentType)
            {
                case (int)Components.Type1Horizontal:
                case (int)Components.Type2Horizontal:
                case (int)Components.Type3Horizontal:
                case (int)Components.Type4Horizontal:
                    return true;
				default:
					return false;
			}
        }

		/// <summary>
		/// Zeroes the window counter and every field array, so data from a previous elevation, such
		/// as a window index or split beyond the new panel count, cannot carry into the next run.
		/// </summary>
		void ResetVars()
		{
			numberOfWindowsInElevation = 0;

			Array.Clear(panelBottomY, 0, panelBottomY.Length);
			Array.Clear(g_pPanFinalY, 0, g_pPanFinalY.Length);
			Array.Clear(g_pPanBeginX, 0, g_pPanBeginX.Length);
			Array.Clear(g_pPanelWidth, 0, g_pPanelWidth.Length);
			Array.Clear(doorOpeningHeight, 0, doorOpeningHeight.Length);
			Array.Clear(doorHeaderProfile, 0, doorHeaderProfile.Length);
			Array.Clear(pPanAngle, 0, pPanAngle.Length);
			Array.Clear(pVertStartY, 0, pVertStartY.Length);
			Array.Clear(pVertFinalY, 0, pVertFinalY.Length);
			Array.Clear(iVertWindow, 0, iVertWindow.Length);
			Array.Clear(verticalIsNextToAnEntrance, 0, verticalIsNextToAnEntrance.Length);
			Array.Clear(sStartPass, 0, sStartPass.Length);
			Array.Clear(sStartCut, 0, sStartCut.Length);
			Array.Clear(sFinalPass, 0, sFinalPass.Length);
			Array.Clear(sFinalCut, 0, sFinalCut.Length);
			Array.Clear(windowBottomY, 0, windowBottomY.Length);
			Array.Clear(windowTopY, 0, windowTopY.Length);
			Array.Clear(pHorzSplHt, 0, pHorzSplHt.Length);
			Array.Clear(iHorzSplNum, 0, iHorzSplNum.Length);
			Array.Clear(iSplitTopHoz, 0, iSplitTopHoz.Length);
			Array.Clear(iSplitBottHoz, 0, iSplitBottHoz.Length);
			Array.Clear(g_pGlassHorizontalStartY, 0, g_pGlassHorizontalStartY.Length);
			Array.Clear(g_pGlassHorizontalProfile, 0, g_pGlassHorizontalProfile.Length);
			Array.Clear(bHasSplit, 0, bHasSplit.Length);
		}

		/// <summary>
		/// Initializes preset metadata such as doorframe and fixed widths
		/// </summary>
		public void DefineFixedPanelMetadata(Elevation elevation)
		{
			ElevationMetadata metadata = elevation.Metadata;

			// Creates one MetaPanel per panel, numbered from 1; every later step indexes this list
			// with panel number minus 1.
			for (int i = 1; i <= elevation.NumberOfPanels; i++)
			{
				metadata.Panels.Add(new MetaPanel() { Number = i });
			}

			foreach (DoorFrame frame in elevation.DoorFrames.Values)
			{
				frame.TransomHeaderProfile = elevation.Frame.HeadProfile;
				//A a frame should only occupy a single panel
				if (frame.Panel > elevation.NumberOfPanels || frame.Panel <= 0)
				{
					throw new Exception(string.Format("The elevation has a door frame that references an invalid panel '{0}'.", frame.Panel));
				}
				// Panels that already report HasDoorFrame are skipped, so when two frames name the
				// same panel, the first one in DoorFrames.Values sets it.
				MetaPanel panel = metadata.Panels[frame.Panel - 1];
				if (!panel.HasDoorFrame)
				{
					//Do not cancel unequal width command on a panel so that user can resize subframe width
					if (!panel.IsFixedWidth)
					{
						panel.IsFixedWidth = true;
					}
					panel.DoorFrame = frame;
					// A subframe's panel also includes both jambs, e.g. width 36 with jamb
					// profiles of 2 and 2 gives 40; a plain door frame instead changes the
					// adjoining vertical profiles in DefineDefaultVerticalAndPanelMetadata.
					if (frame.IsSubFrame)
					{
						panel.Width = frame.Width + frame.LeftJambProfile + frame.RightJambProfile;
					}
					else
					{
						panel.Width = frame.Width;
					}
				}
			}

			foreach (ElevationCommand command in elevation.Commands)
			{
				if (command.CommandName == "unequal")
				{
					foreach (int panelNumber in command.Panels)
					{
						//Skip if not in range of elevation
						if (panelNumber > elevation.NumberOfPanels) { continue; }
						MetaPanel panel = metadata.Panels[panelNumber - 1];
						//Do not cancel unequal a panel (from an entrance/subframe) that has already been given a width
						if (!panel.IsFixedWidth)
						{
							panel.IsFixedWidth = true;
							// Negative widths are clamped to 0 before rounding with Round16th;
							// when several unequal commands name one panel, the first one wins.
							panel.Width = Round16th(elevation, Math.Max(Convert.ToDouble(command.Width), 0));
						}
					}
				}
			}

			// When every panel holds a door frame, the sill receptor is switched off on the frame.
			if (!HasPanelsWithoutDoors(elevation))
			{
				elevation.Frame.SillReceptorProfile = 0;
				elevation.Frame.HasSillReceptor = false;
			}
		}

		private bool HasPanelsWithoutDoors(Elevation elevation)
		{
			foreach (var panel in elevation.Metadata.Panels)
			{
				if (!panel.HasDoorFrame)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Builds NumberOfPanels + 1 verticals and sets their profiles from the frame, door jambs
		/// and altvert commands. It then lays panels out left to right between centerlines, sharing
		/// the leftover width among panels that are not fixed width.
		/// </summary>
		public void DefineDefaultVerticalAndPanelMetadata(Elevation elevation)
		{
			var metadata = elevation.Metadata;
			FramingSystem frame = elevation.Frame;
			int precision = elevation.Settings.Precision;
			//Create all of the verticals upfront
			for (int i = 0; i <= elevation.NumberOfPanels; i++)
			{
				MetaVertical vert = new MetaVertical();
				if (i == 0)
				{
					vert.Profile = frame.LeftWallJambProfile;
				}
				else if (i == elevation.NumberOfPanels)
				{
					vert.Profile = frame.RightWallJambProfile;
				}
				else
				{
					vert.Profile = frame.VerticalProfile;
				}
				metadata.Verticals.Add(vert);
			}

			//Initialize all panels to have a Top Y according to elevation height
			for (int i = 1; i <= elevation.NumberOfPanels; i++)
			{
				metadata.Panels[i - 1].TopLeftY = elevation.OriginalHeight.RoundDownToPrecision(elevation.Settings.Precision);
			}

			//Set up all centerline verticals
			foreach (ElevationCommand command in elevation.Commands)
			{
				if (command.CommandName == "centerline" && command.Panel <= elevation.NumberOfPanels)
				{
					MetaVertical vert = metadata.Verticals[command.Panel];
					vert.IsCenterline = true;
					// Alt1 is parsed with the invariant culture, so it must use a dot as the
					// decimal separator; an unparsable value throws.
					vert.CenterX = double.Parse(command.Alt1, CultureInfo.InvariantCulture).RoundDownToPrecision(precision); ;
				}
			}

			//Set up all door frame verticals
			foreach (DoorFrame doorFrame in elevation.DoorFrames.Values)
			{
				// Non-subframe door frames set the profiles of the verticals on both sides of
				// their panel; altvert commands run afterwards, so an altvert on the same vertical
				// overrides the jamb profile.
				if (doorFrame.Panel <= elevation.NumberOfPanels && !doorFrame.IsSubFrame)
				{
					MetaVertical leftVert = metadata.Verticals[doorFrame.Panel - 1];
					MetaVertical rightVert = metadata.Verticals[doorFrame.Panel];
					leftVert.Profile = ((double)doorFrame.LeftJambProfile).RoundDownToPrecision(precision);
					rightVert.Profile = ((double)doorFrame.RightJambProfile).RoundDownToPrecision(precision);
				}
			}

			//Set up alternate Vert Profiles
			foreach (ElevationCommand command in elevation.Commands)
			{
				if (command.CommandName == "altvert" && command.Panel <= elevation.NumberOfPanels)
				{
					MetaVertical vert = metadata.Verticals[command.Panel];
					vert.IsAlternate = true;
					vert.Profile = double.Parse(command.Alt1, CultureInfo.InvariantCulture).RoundDownToPrecision(precision);
				}
			}

			//Set The left edge of the first vertical to caulk joint profile
			metadata.Verticals.First().X = frame.LeftCaulkJoint;
			//Set the right most X to be full width - profile
			MetaVertical rightVertical = metadata.Verticals[elevation.NumberOfPanels];
			// The right vertical's X starts at the rounded width less its profile and caulk joint,
			// but the layout loop below overwrites it unless it is a centerline.
			rightVertical.X = elevation.OriginalWidth.RoundDownToPrecision(precision) - rightVertical.Profile - frame.RightCaulkJoint;

			//OUTER loop for splitting elevation into centerline subdivisions
			int startingCenterlineIndex = 0;
			// Each pass handles one subdivision, running from the previous centerline to the next
			// centerline vertical or the last vertical, until the last vertical is reached.
			while (startingCenterlineIndex != elevation.NumberOfPanels)
			{
				int prevCenterlineIndex = startingCenterlineIndex;

				//INNER loop for splitting centerline subdivisions into panels
				for (int i = startingCenterlineIndex + 1; i <= elevation.NumberOfPanels; i++)
				{
					if (metadata.Verticals[i].IsCenterline || i == elevation.NumberOfPanels)
					{
						startingCenterlineIndex = i;
						break;
					}
				}

				var prevCenterline = metadata.Verticals[prevCenterlineIndex];
				var centerline = metadata.Verticals[startingCenterlineIndex];


				double totalSplitProfileWidth = 0;
				// Example: two bounding verticals and two inner verticals, all with profile 2,
				// give 1 + 2 + 2 + 1 = 6, since each bounding profile is shared with the
				// neighbouring subdivision.
				for (int i = prevCenterlineIndex; i <= startingCenterlineIndex; i++)
				{
					MetaVertical vert = metadata.Verticals[i];
					//Profile on center lines counts half
					if (i == prevCenterlineIndex || i == startingCenterlineIndex)
					{
						totalSplitProfileWidth += vert.Profile / 2.0;
					}
					else
					{
						totalSplitProfileWidth += vert.Profile;
					}
				}
				//Get total width of panels that are fixed
				double totalWidthSpecifiedBetweenCenterlines = 0;
				int indexOfLastFlexiblePanel = -1;
				int numFlexiblePanels = 0;
				for (int i = prevCenterlineIndex + 1; i <= startingCenterlineIndex; i++)
				{
					var panel = metadata.Panels[i - 1];
					if (panel.IsFixedWidth)
					{
						totalWidthSpecifiedBetweenCenterlines += panel.Width;
					}
					else
					{
						indexOfLastFlexiblePanel = i;
						numFlexiblePanels += 1;
					}
				}
				//Width left over after splits for panels that are flexible width
				double centerlinesX = prevCenterline.CenterX;
				// Example: CenterX values of 0 and 100, profiles totalling 6 and no fixed panels
				// leave 94 for three flexible panels.
				double widthLeftOverAfterFixedPanelsAndSplits = centerline.CenterX - centerlinesX - totalSplitProfileWidth - totalWidthSpecifiedBetweenCenterlines;


				// In the last subdivision, a negative leftover or a lack of flexible panels is
				// treated as zero, so only earlier subdivisions can throw the two errors below.
				if (widthLeftOverAfterFixedPanelsAndSplits < 0 || numFlexiblePanels == 0)
				{
					if (startingCenterlineIndex == elevation.NumberOfPanels)
					{
						widthLeftOverAfterFixedPanelsAndSplits = 0;
					}
				}
				if (widthLeftOverAfterFixedPanelsAndSplits < 0)
				{
					throw new InvalidOperationException(string.Format("The total width of unequal panels, doors, and vertical profiles is too large to fit between verticals {0} and {1}.", prevCenterlineIndex, startingCenterlineIndex));
				}
				//Make sure that there are panels left available to put any left over width
				if (widthLeftOverAfterFixedPanelsAndSplits > 0 && numFlexiblePanels <= 0)
				{
					throw new InvalidOperationException(string.Format("No flexible panels between verticals {0} and {1} to fill remaining width, try freeing up a panel, adjusting a centerline, or change the elevation width", prevCenterlineIndex, startingCenterlineIndex));
				}
				//END Calculate whether centerlines need any more width and make sure there is room in the centerline subdivision
				//Determine panel widths for optimum layout
				double remainingWidthForVariablePanels = (widthLeftOverAfterFixedPanelsAndSplits / numFlexiblePanels).RoundDownToPrecision(precision);
				double remainingWidthForLastPanel = (widthLeftOverAfterFixedPanelsAndSplits - (remainingWidthForVariablePanels * numFlexiblePanels)).RoundDownToPrecision(precision);
				//Interator over every vert in the current centerline's subdivision 
				for (int i = prevCenterlineIndex + 1; i <= startingCenterlineIndex; i++)
				{
					MetaVertical lastVert = metadata.Verticals[i - 1];
					MetaPanel currentPanel = metadata.Panels[i - 1];
					MetaVertical currentVert = metadata.Verticals[i];

					//Calculate and set panel positions
					currentPanel.X = lastVert.X + lastVert.Profile;
					//Calculates panel width
					if (!currentPanel.IsFixedWidth)
					{
						if (i == indexOfLastFlexiblePanel)
						{
							if (elevation.Settings.RoundLastPanel || startingCenterlineIndex != elevation.NumberOfPanels)
							{
								currentPanel.Width = remainingWidthForVariablePanels + remainingWidthForLastPanel;
							}
							else
							{
								currentPanel.Width = remainingWidthForVariablePanels;
							}
						}
						else
						{
							currentPanel.Width = remainingWidthForVariablePanels;
						}
					}


					if (!currentVert.IsCenterline)
					{
						currentVert.X = currentPanel.X + currentPanel.Width;
					}
				}
			}

			// Because the right vertical's X comes from the accumulated layout, ActualWidth can
			// differ from OriginalWidth, e.g. when a rounding remainder is dropped in the last
			// subdivision.
			elevation.ActualWidth = rightVertical.X + rightVertical.Profile + frame.RightCaulkJoint;
		}

		/// <summary>
		/// All-panel bulkheads (negative Panel) are applied in a first pass and listed ones (Panel
		/// 0) in a second, so a listed panel ends with its listed Y whatever the command order.
		/// Door panels keep their Y, and commands with a positive Panel are ignored here.
		/// </summary>
		private void DefineBulkheadMetadata(Elevation elevation)
		{
			ElevationMetadata metadata = elevation.Metadata;
			foreach (ElevationCommand command in elevation.Commands)
			{
				//A negative panel means all the panels in the elevation
				if (command.CommandName == "bulkhead" && command.Panel < 0)
				{
					for (int i = 1; i <= elevation.NumberOfPanels; i++)
					{
						MetaPanel panel = metadata.Panels[i - 1];
						//Do not bulkhead door panels
						if (!panel.HasDoorFrame)
						{
							panel.Y = command.Y;
						}
					}
				}
			}
			foreach (ElevationCommand command in elevation.Commands)
			{
				if (command.CommandName == "bulkhead" && command.Panel == 0)
				{
					foreach (int panelNumber in command.Panels.ToList())
					{
						if (panelNumber <= elevation.NumberOfPanels) //Range Check
						{
							MetaPanel panel = metadata.Panels[panelNumber - 1];
							if (!panel.HasDoorFrame)
							{
								panel.Y = command.Y;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets panel tops to the command's EndY, door panels included; commands run in list order,
		/// so a later shorten on the same panel wins. A negative Panel means all panels, and any
		/// other value uses the Panels list.
		/// </summary>
		private void DefineShortenMetadata(Elevation elevation)
		{
			ElevationMetadata metadata = elevation.Metadata;
			foreach (ElevationCommand command in elevation.Commands)
			{
				if (command.CommandName == "shorten")
				{
					if (command.Panel < 0)
					{
						for (int i = 0; i < metadata.Panels.Count; i++)
						{
							MetaPanel panel = metadata.Panels[i];
							panel.TopLeftY = command.EndY;
						}
					}
					else
					{//This is a case where you can have a panels separated by commas eg 1,2,3                     
						foreach (int panelNumber in command.Panels.ToList())
						{
							if (panelNumber <= elevation.NumberOfPanels)
							{
								metadata.Panels[panelNumber - 1].TopLeftY = command.EndY;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Slopes the tops of panels startPanel through endPanel, and of the vertical to the right
		/// of each, linearly from the left vertical of startPanel, whose top is set to rakeStartY.
		/// </summary>
		private void CalculateRakeMetadata(int startPanel, int endPanel, double rakeStartY, double rakeSlope, Elevation elevation)
		{
			FramingSystem framingSystem = elevation.Frame;
			ElevationMetadata metadata = elevation.Metadata;

			MetaVertical firstVertical = metadata.Verticals[startPanel - 1];
			firstVertical.TopLeftY = rakeStartY;
			firstVertical.Slope = rakeSlope;
			MetaPanel firstPanel = metadata.Panels[startPanel - 1];
			double _verticalX = firstVertical.X; //Sets X for first panel in iteration of For loop
												 //Append the later Tops of each panel and vertical in the rake
			for (int panelNumber = startPanel; panelNumber <= endPanel; panelNumber++)
			{
				MetaPanel panel = metadata.Panels[panelNumber - 1];
				// Example: with the left vertical at X 0, rakeStartY 100 and slope 0.5, a panel at
				// X 2 gets top 101 and a vertical at X 40 gets 120; a negative slope lowers tops
				// to the right.
				double deltaY = (panel.X - _verticalX) * rakeSlope;
				panel.TopLeftY = rakeStartY + deltaY;
				panel.Slope = rakeSlope;
				MetaVertical vert = metadata.Verticals[panelNumber];
				deltaY = (vert.X - _verticalX) * rakeSlope;
				vert.TopLeftY = rakeStartY + deltaY;
				vert.Slope = rakeSlope;
			}
		}
	}
}
