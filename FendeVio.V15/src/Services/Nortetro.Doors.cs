/*
 * CutDoors turns every door in an elevation into positioned cut pieces: stiles, top and bottom
 * rails, an optional mid rail, glass stops and glass lites. For each door it reads the panel's
 * start x from g_pPanBeginX and skips panels whose doorOpeningHeight is not positive. A "Pair"
 * hinge splits the width into two equal leaves, labelled with "a" and "b" suffixes; any other
 * value cuts a single leaf. Each piece comes from AddCutPart2 through one shared ref variable and
 * is then given a label, left x, top y and a length along x or y, while glass goes through
 * CutDoorGlass. Y grows upward, so TopLeftY is a piece's upper edge; a mid rail splits each leaf
 * into upper "1" and lower "2" lites, and a positive GlassStopProfile adds stops around each lite.
 */
using FendeVio.Entities;

namespace FendeVio.Services
{
	public partial class Nortetro : INortetroService
	{
		/// <summary>
		/// Returns nothing; all output is the pieces produced through AddCutPart2 and CutDoorGlass
		/// on the given elevation, using the panel-indexed g_pPanBeginX and doorOpeningHeight
		/// values of this class, which must already hold entries for every door's panel.
		/// </summary>
		public void CutDoors(Elevation elevation)
		{
			// Glass stop profile of the current door, copied into a short local because almost
			// every stop and glass formula below subtracts it once or twice.
			double sa;
			// These working values are shared across the two leaves of a pair and across doors;
			// tempx and tempLx in particular are reassigned several times within one door, so the
			// order of the blocks below matters.
			double tempx, tempy, tempLx, tempLy, daylightx, daylighty, daylightWidth, stopLx;
			int iTempPanel;
			string sTempPanel;
			// Starts as null; each AddCutPart2 call replaces it through the ref argument, and the
			// property assignments after each call depend on that.
			AssemblyCut oCut = default(AssemblyCut);

			int doorCount = elevation.Doors.Count;
			// With no doors the method leaves before any panel or frame lookup is made.
			if (doorCount == 0) return;
			foreach (Door currentDoor in elevation.Doors.Values)
			{
				// The frame of the same panel is used only to decide whether the glass x is
				// shifted by the left jamb profile when it is a sub-frame.
				DoorFrame dFr = elevation.DoorFrames[currentDoor.Panel];
				// A panel whose door opening height is zero or negative produces no cuts at all,
				// not even stiles.
				if (doorOpeningHeight[currentDoor.Panel] <= 0) continue;

				// Reset per door so that a door never starts from the previous door's glass sizes.
				daylightWidth = 0;
				daylighty = 0;
				iTempPanel = currentDoor.Panel;
				sTempPanel = iTempPanel.ToString();
				// Rail length for one leaf of a pair: half the width less two stiles and the full
				// width deduction. Example: Width 72, StileProfile 2, WidthDeduct 0.25 gives 36 -
				// 4 - 0.25 = 31.75. A single door recomputes this further down.
				tempLx = currentDoor.Width / 2 - currentDoor.StileProfile * 2 - currentDoor.WidthDeduct;
				// Top edge of the stiles and top rail: half the height deduction is taken off the
				// top. Example: Height 84, HeightDeduct 0.25 gives 83.875.
				tempy = currentDoor.Height - currentDoor.HeightDeduct / 2;
				// Stile length: the full height deduction and the bottom gap both come off.
				// Example: Height 84, HeightDeduct 0.25, BottomDoorGap 0.5 gives 83.25, so the
				// stile bottom sits at 83.875 - 83.25 = 0.625, which is the gap plus half the
				// deduction.
				tempLy = currentDoor.Height - currentDoor.HeightDeduct - currentDoor.BottomDoorGap;
				sa = currentDoor.GlassStopProfile;
				
				// Exact, case-sensitive comparison; only the literal "Pair" takes the two-leaf
				// branch.
				if (currentDoor.Hinge == "Pair")
				{
					//----------------------------- HINGE STILE LEFT OF PAIR-------------------------------------
					AddCutPart2(ref oCut, elevation, "Door Hinge Stile", currentDoor.StileProfile, 0);
					oCut.Label = "drStileL" + sTempPanel + "a";
					// The left leaf starts half a width deduction in from the panel start, the
					// same clearance the right leaf keeps at the far edge.
					oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.WidthDeduct / 2;
					oCut.TopLeftY = tempy;
					oCut.LengthX = 0;
					oCut.LengthY = tempLy;
					oCut.PanelNumber = iTempPanel;
					//--------------------------------------------------------------------------------------------

					//----------------------------- LOCK STILE LEFT OF PAIR-------------------------------------
					AddCutPart2(ref oCut, elevation, "Door Lock Stile", currentDoor.StileProfile, 0);
					oCut.Label = "drStileR" + sTempPanel + "a";
					// Places the lock stile against the leaf's right edge at half the width less
					// half the deduction. Example: begin 0, Width 72, WidthDeduct 0.25,
					// StileProfile 2 gives 36 - 0.125 - 2 = 33.875, so the stile ends at 35.875.
					oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width / 2 - currentDoor.WidthDeduct / 2 - currentDoor.StileProfile;
					oCut.TopLeftY = tempy;
					oCut.LengthX = 0;
					oCut.LengthY = tempLy;
					oCut.PanelNumber = iTempPanel;
					//--------------------------------------------------------------------------------------------
					tempx = g_pPanBeginX[iTempPanel] + currentDoor.StileProfile + currentDoor.WidthDeduct / 2;
					//----------------------------- TOP RAIL LEFT OF PAIR --------------------------------------
					AddCutPart2(ref oCut, elevation, "Door Top Rail", currentDoor.TopRailProfile, 0);
					oCut.Label = "drTop" + sTempPanel + "a";
					oCut.LeftX = tempx;
					oCut.TopLeftY = tempy;
					oCut.LengthX = tempLx;
					oCut.LengthY = 0;
					oCut.PanelNumber = iTempPanel;
					//--------------------------------------------------------------------------------------------
					daylightx = (dFr.IsSubFrame ? dFr.LeftJambProfile : 0) + tempx + sa - currentDoor.HorizontalAddToDaylight / 2;
					// Opening between the stiles minus a stop on each side. Example: Width 72,
					// WidthDeduct 0.25, StileProfile 2, stop 0.5 gives 36 - 0.25 - 4 - 1 = 30.75.
					// The right leaf reuses this value because both leaves have the same size.
					daylightWidth = currentDoor.Width / 2 - currentDoor.WidthDeduct - currentDoor.StileProfile * 2 - sa * 2;

					//--------------------------- MID RAIL LEFT OF PAIR ---------------------------------------
					if (currentDoor.MidRailProfile > 0)
					{
						AddCutPart2(ref oCut, elevation, "Door Mid Rail", currentDoor.MidRailProfile, 0);
						oCut.Label = "drMid" + sTempPanel + "a";
						oCut.LeftX = tempx;
						// Top edge of the mid rail: MidRailCenterline is measured from the door's
						// bottom edge, so half the rail height, half the height deduction and the
						// bottom gap are added. Example: centerline 36, MidRailProfile 4,
						// HeightDeduct 0.25, gap 0.5 gives 36 + 2 + 0.125 + 0.5 = 38.625.
						oCut.TopLeftY = currentDoor.MidRailCenterline + currentDoor.MidRailProfile / 2 + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap;
						oCut.LengthX = tempLx;
						oCut.LengthY = 0;
						oCut.PanelNumber = iTempPanel;

						daylighty = currentDoor.Height - currentDoor.BottomDoorGap - currentDoor.HeightDeduct;
						// Upper lite height is the door height less the gap, deduction, top rail,
						// one stop, and the mid rail's top edge plus a second stop. Example: 84 -
						// 0.5 - 0.25 - 2 - 0.5 - (36 + 2 + 0.5) = 42.25 before the vertical add.
						daylighty = daylighty - currentDoor.TopRailProfile - sa - (currentDoor.MidRailCenterline + currentDoor.MidRailProfile / 2 + sa);
						daylighty += currentDoor.VerticalAddToDaylight;
						// The glass top sits one stop below the top rail and rises by half of
						// VerticalAddToDaylight, so the extra height is split between the top and
						// bottom edges; the "1a" piece is the upper lite of the left leaf.
						CutDoorGlass(elevation, daylightx, daylightWidth + currentDoor.HorizontalAddToDaylight, currentDoor.Height - currentDoor.HeightDeduct / 2 - currentDoor.TopRailProfile - sa + currentDoor.VerticalAddToDaylight / 2, daylighty, iTempPanel, "1" + "a");
						// Lower lite height runs from under the mid rail to above the bottom rail,
						// with a stop at each end. Example: 36 - 2 - 4 - 1 = 29 with
						// BottomRailProfile 4 and stop 0.5.
						daylighty = currentDoor.MidRailCenterline - currentDoor.MidRailProfile / 2 - currentDoor.BottomRailProfile - sa * 2 + currentDoor.VerticalAddToDaylight;
						// The top of the lower lite is one stop below the mid rail's underside.
						// Example: 36 + 0.125 + 0.5 - 2 - 0.5 = 34.125, and 34.125 - 29 = 5.125 is
						// one stop above the bottom rail's top edge.
						CutDoorGlass(elevation, daylightx, daylightWidth + currentDoor.HorizontalAddToDaylight, currentDoor.MidRailCenterline + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap - currentDoor.MidRailProfile / 2 - sa + currentDoor.VerticalAddToDaylight / 2, daylighty, iTempPanel, "2" + "a");
					}
					else
					{
						// Without a mid rail the single lite fills the space between the top and
						// bottom rails less one stop at each. Example: 84 - 0.5 - 0.25 - 2 - 0.5 -
						// (4 + 0.5) = 76.25.
						daylighty = currentDoor.Height - currentDoor.BottomDoorGap - currentDoor.HeightDeduct - currentDoor.TopRailProfile - sa - (currentDoor.BottomRailProfile + sa);
						daylighty += currentDoor.VerticalAddToDaylight;
						CutDoorGlass(elevation, daylightx, daylightWidth + currentDoor.HorizontalAddToDaylight, currentDoor.Height - currentDoor.HeightDeduct / 2 - currentDoor.TopRailProfile - sa + currentDoor.VerticalAddToDaylight / 2, daylighty, iTempPanel, "1" + "a");
					}
					//------------------------------------------------------------------------------------------

					//----------------------------- BOTTOM RAIL LEFT OF PAIR -----------------------------------
					AddCutPart2(ref oCut, elevation, "Door Bottom Rail", currentDoor.BottomRailProfile, 0);
					oCut.Label = "drBott" + sTempPanel + "a";
					oCut.LeftX = tempx;
					// Y values grow upward, so the bottom rail's upper edge is its own height
					// above the gap and half the deduction. Example: 4 + 0.5 + 0.125 = 4.625.
					oCut.TopLeftY = currentDoor.BottomRailProfile + currentDoor.BottomDoorGap + currentDoor.HeightDeduct / 2;
					oCut.LengthX = tempLx;
					oCut.LengthY = 0;
					oCut.PanelNumber = iTempPanel;
					//--------------------------------------------------------------------------------------------

					if (sa > 0)
					{
						// ------------------------ HOR. GSTOP TOP LT OF PAIR -----------------------------------
						tempx = g_pPanBeginX[currentDoor.Panel] + currentDoor.StileProfile + sa + currentDoor.WidthDeduct / 2;
						// The stop length goes into stopLx instead of tempLx because the right
						// leaf's top and bottom rails still need the rail length held in tempLx.
						// Example: 35.875 - 2 - 0.5 - 2.625 = 30.75 with the figures used above.
						stopLx = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width / 2 - currentDoor.StileProfile - currentDoor.WidthDeduct / 2 - sa - tempx;
						AddCutPart2(ref oCut, elevation, "Door Horizontal Glass Stop", sa, 0);
						oCut.Label = "drgsT" + sTempPanel + "a";
						oCut.LeftX = tempx;
						// The top stop hangs directly under the top rail, so its upper edge equals
						// the rail's lower edge.
						oCut.TopLeftY = currentDoor.Height - currentDoor.HeightDeduct / 2 - currentDoor.TopRailProfile;
						oCut.LengthX = stopLx;
						oCut.LengthY = 0;
						oCut.PanelNumber = iTempPanel;
						// ---------------------------------------------------------------------------
						// ------------------------ HOR. GSTOP BOT LT OF PAIR -----------------------------------
						AddCutPart2(ref oCut, elevation, "Door Horizontal Glass Stop", sa, 0);
						oCut.Label = "drgsB" + sTempPanel + "a";
						oCut.LeftX = tempx;
						// The bottom stop rests on the bottom rail, so its upper edge is one stop
						// profile above the rail's top edge.
						oCut.TopLeftY = sa + currentDoor.BottomRailProfile + currentDoor.BottomDoorGap + currentDoor.HeightDeduct / 2;
						oCut.LengthX = stopLx;
						oCut.LengthY = 0;
						oCut.PanelNumber = currentDoor.Panel;
						//----------------------------------------------------------------------------

						if (currentDoor.MidRailProfile > 0)
						{

							//--- VER. GSTOP LEFT TOP LT OF PAIR AT MID RAIL HT (X) ------------------------------
							AddCutPart2(ref oCut, elevation, "Door Vertical Glass Stop", sa, 0);
							// The "1" suffix marks stops around the upper lite and "2" those
							// around the lower lite, matching the glass piece suffixes.
							oCut.Label = "drgsL" + sTempPanel + "a1";
							oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.StileProfile + currentDoor.WidthDeduct / 2;
							oCut.TopLeftY = currentDoor.Height - currentDoor.HeightDeduct / 2 - currentDoor.TopRailProfile;
							oCut.LengthX = 0;
							// Vertical stops run the full height between the top rail and the mid
							// rail. Example: top edge 84 - 0.125 - 2 = 81.875 minus mid rail top
							// 38.625 gives 43.25.
							oCut.LengthY = oCut.TopLeftY - (currentDoor.MidRailCenterline + currentDoor.MidRailProfile / 2 + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap);
							oCut.LengthY = Round16th(elevation, oCut.LengthY);
							oCut.PanelNumber = iTempPanel;

							//----------------------------------------------------------------------

							//-------- VER. GSTOP RIGHT TOP LT OF PAIR AT MID RAIL HT (X) ---------------------
							AddCutPart2(ref oCut, elevation, "Door Vertical Glass Stop", sa, 0);
							oCut.Label = "drgsR" + sTempPanel + "a1";
							// The right vertical stop's left edge is one stop profile in from the
							// lock stile.
							oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width / 2 - currentDoor.StileProfile - currentDoor.WidthDeduct / 2 - sa;
							oCut.TopLeftY = currentDoor.Height - currentDoor.HeightDeduct / 2 - currentDoor.TopRailProfile;
							oCut.LengthX = 0;
							oCut.LengthY = oCut.TopLeftY - (currentDoor.MidRailCenterline + currentDoor.MidRailProfile / 2 + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap);
							oCut.LengthY = Round16th(elevation, oCut.LengthY);
							oCut.PanelNumber = iTempPanel;
							//----------------------------------------------------------------------


							//------- HOR. GSTOP BOT TOP LT OF PAIR AT MID RAIL HT (X) ------------------------ 
							AddCutPart2(ref oCut, elevation, "Door Horizontal Glass Stop", sa, 0);
							oCut.Label = "drgsB" + sTempPanel + "a1";
							oCut.LeftX = tempx;
							// This stop sits on the mid rail under the upper lite, one stop
							// profile above the rail's top edge.
							oCut.TopLeftY = currentDoor.MidRailCenterline + currentDoor.MidRailProfile / 2 + sa + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap;
							oCut.LengthX = stopLx;
							oCut.LengthY = 0;
							oCut.PanelNumber = iTempPanel;
							//----------------------------------------------------------------------

							//------------- VER. GSTOP BOT LEFT AT MID RAIL HT (Y) -------------------------
							AddCutPart2(ref oCut, elevation, "Door Vertical Glass Stop", sa, 0);
							oCut.Label = "drgsL" + sTempPanel + "a2";
							oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.StileProfile + currentDoor.WidthDeduct / 2;
							// The lower vertical stops start at the mid rail's underside. Example:
							// 36 - 2 + 0.125 + 0.5 = 34.625; ending at the bottom rail's top edge
							// of 4.625 gives a length of 30.
							oCut.TopLeftY = currentDoor.MidRailCenterline - currentDoor.MidRailProfile / 2 + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap;
							oCut.LengthX = 0;
							oCut.LengthY = oCut.TopLeftY - (currentDoor.BottomRailProfile + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap);
							oCut.LengthY = Round16th(elevation, oCut.LengthY);
							oCut.PanelNumber = iTempPanel;

							//-----------------------------------------------------------------------

							AddCutPart2(ref oCut, elevation, "Door Vertical Glass Stop", sa, 0);
							oCut.Label = "drgsR" + sTempPanel + "a2";
							oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width / 2 - sa - currentDoor.StileProfile - currentDoor.WidthDeduct / 2;
							oCut.TopLeftY = currentDoor.MidRailCenterline - currentDoor.MidRailProfile / 2 + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap;
							oCut.LengthX = 0;
							oCut.LengthY = oCut.TopLeftY - (currentDoor.BottomRailProfile + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap);
							oCut.LengthY = Round16th(elevation, oCut.LengthY);
							oCut.PanelNumber = iTempPanel;

							// ---------------------------------------------------------------------

							//------------- HOR. GSTOP TOP AT MID RAIL HT (Y) -------------------------
							AddCutPart2(ref oCut, elevation, "Door Horizontal Glass Stop", sa, 0);
							oCut.Label = "drgsT" + sTempPanel + "a2";
							oCut.LeftX = tempx;
							// This stop hangs from the mid rail's underside over the lower lite,
							// so its top edge is the same y as the lower vertical stops'.
							oCut.TopLeftY = currentDoor.MidRailCenterline - currentDoor.MidRailProfile / 2 + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap;
							oCut.LengthX = stopLx;
							oCut.LengthY = 0;
							oCut.PanelNumber = iTempPanel;

							//-----------------------------------------------------------------------
						}
						else
						{

							//----------------------------------- STILE VERT GSTOP-----------------------------------
							AddCutPart2(ref oCut, elevation, "Door Vertical Glass Stop", sa, 0);
							oCut.Label = "drgsL" + sTempPanel + "a";
							oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.StileProfile + currentDoor.WidthDeduct / 2;
							// With no mid rail, each vertical stop spans from under the top rail
							// down to the bottom rail's top edge in one piece.
							oCut.TopLeftY = currentDoor.Height - currentDoor.TopRailProfile - currentDoor.HeightDeduct / 2;
							oCut.LengthX = 0;
							oCut.LengthY = oCut.TopLeftY - (currentDoor.BottomRailProfile + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap);
							oCut.PanelNumber = iTempPanel;
							//--------------------------------------------------------------------------

							AddCutPart2(ref oCut, elevation, "Door Vertical Glass Stop", sa, 0);
							oCut.Label = "drgsR" + sTempPanel + "a";
							oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width / 2 - sa - currentDoor.StileProfile - currentDoor.WidthDeduct / 2;
							oCut.TopLeftY = currentDoor.Height - currentDoor.TopRailProfile - currentDoor.HeightDeduct / 2;
							oCut.LengthX = 0;
							oCut.LengthY = oCut.TopLeftY - (currentDoor.BottomRailProfile + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap);
							oCut.LengthY = Round16th(elevation, oCut.LengthY);
							oCut.PanelNumber = iTempPanel;
							// ---------------------------------------------------------------------
						}
					}
					//--------------------------- MEETING STILE RIGHT PAIR ---------------------------------------
					AddCutPart2(ref oCut, elevation, "Door Meeting Stile", currentDoor.StileProfile, 0);
					oCut.Label = "drStileL" + sTempPanel + "b";
					// The right leaf starts half a deduction past the middle, so the leaves are
					// one full width deduction apart. Example: Width 72, WidthDeduct 0.25 puts the
					// left leaf's edge at 35.875 and this stile at 36.125.
					oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width / 2 + currentDoor.WidthDeduct / 2;
					oCut.TopLeftY = tempy;
					oCut.LengthX = 0;
					oCut.LengthY = tempLy;
					oCut.PanelNumber = iTempPanel;

					//------------------------------------------------------------------------------------------

					//--------------------------- HINGE STILE RIGHT PAIR ----------------------------------------
					AddCutPart2(ref oCut, elevation, "Door Hinge Stile", currentDoor.StileProfile, 0);
					oCut.Label = "drStileR" + sTempPanel + "b";
					// The outer hinge stile ends half a deduction short of the panel's far edge,
					// mirroring the left leaf.
					oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width - currentDoor.StileProfile - currentDoor.WidthDeduct / 2;
					oCut.TopLeftY = tempy;
					oCut.LengthX = 0;
					oCut.LengthY = tempLy;
					oCut.PanelNumber = iTempPanel;

					//------------------------------------------------------------------------------------------
					tempx = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width / 2 + currentDoor.StileProfile + currentDoor.WidthDeduct / 2;
					// Same glass offset rule as the left leaf, measured from the right leaf's
					// inner edge; daylightWidth is not recomputed because both leaves have equal
					// widths.
					daylightx = (dFr.IsSubFrame ? dFr.LeftJambProfile : 0) + tempx + sa - currentDoor.HorizontalAddToDaylight / 2;
					//------------------------------- TOP RAIL RIGHT PAIR -------------------------------------
					AddCutPart2(ref oCut, elevation, "Door Top Rail", currentDoor.TopRailProfile, 0);
					oCut.Label = "drTop" + sTempPanel + "b";
					oCut.LeftX = tempx;
					oCut.TopLeftY = tempy;
					// tempLx still holds the leaf rail length here because the left leaf's stops
					// used stopLx.
					oCut.LengthX = tempLx;
					oCut.LengthY = 0;
					oCut.PanelNumber = iTempPanel;

					//------------------------------------------------------------------------------------------

					//--------------------------- MID RAIL RIGHT PAIR ------------------------------------------
					if (currentDoor.MidRailProfile > 0)
					{
						AddCutPart2(ref oCut, elevation, "Door Mid Rail", currentDoor.MidRailProfile, 0);
						oCut.Label = "drMid" + sTempPanel + "b";
						oCut.LeftX = tempx;
						oCut.TopLeftY = currentDoor.MidRailCenterline + currentDoor.MidRailProfile / 2 + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap;
						oCut.LengthX = tempLx;
						oCut.LengthY = 0;
						oCut.PanelNumber = iTempPanel;
						//-------------------------- HOR LITES RIGHT PAIR ------------------------------------
						daylighty = currentDoor.Height - currentDoor.BottomDoorGap - currentDoor.HeightDeduct;
						daylighty = daylighty - currentDoor.TopRailProfile - sa - (currentDoor.MidRailCenterline + currentDoor.MidRailProfile / 2 + sa);
						daylighty += currentDoor.VerticalAddToDaylight;
						// Uses the same height formulas as the left leaf, with the "b" suffix
						// marking the right leaf's lites.
						CutDoorGlass(elevation, daylightx, daylightWidth + currentDoor.HorizontalAddToDaylight, currentDoor.Height - currentDoor.HeightDeduct / 2 - currentDoor.TopRailProfile - sa + currentDoor.VerticalAddToDaylight / 2, daylighty, iTempPanel, "1" + "b");
						daylighty = currentDoor.MidRailCenterline - currentDoor.MidRailProfile / 2 - currentDoor.BottomRailProfile - sa * 2 + currentDoor.VerticalAddToDaylight;
						CutDoorGlass(elevation, daylightx, daylightWidth + currentDoor.HorizontalAddToDaylight, currentDoor.MidRailCenterline + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap - currentDoor.MidRailProfile / 2 - sa + currentDoor.VerticalAddToDaylight / 2, daylighty, iTempPanel, "2" + "b");
					}
					else
					{
						daylighty = currentDoor.Height - currentDoor.BottomDoorGap - currentDoor.HeightDeduct - currentDoor.TopRailProfile - sa - (currentDoor.BottomRailProfile + sa);
						daylighty += currentDoor.VerticalAddToDaylight;
						CutDoorGlass(elevation, daylightx, daylightWidth + currentDoor.HorizontalAddToDaylight, currentDoor.Height - currentDoor.HeightDeduct / 2 - currentDoor.TopRailProfile - sa + currentDoor.VerticalAddToDaylight / 2, daylighty, iTempPanel, "1" + "b");
					}
					//----------------------------- BOTTOM RAIL RIGHT PAIR --------------------------------------
					AddCutPart2(ref oCut, elevation, "Door Bottom Rail", currentDoor.BottomRailProfile, 0);
					oCut.Label = "drBott" + sTempPanel + "b";
					oCut.LeftX = tempx;
					oCut.TopLeftY = currentDoor.BottomRailProfile + currentDoor.BottomDoorGap + currentDoor.HeightDeduct / 2;
					oCut.LengthX = tempLx;
					oCut.LengthY = 0;
					oCut.PanelNumber = iTempPanel;

					//------------------------------------------------------------------------------------------

					if (sa > 0)
					{
						//------------------------ HOR. GSTOP TOP RT OF PAIR -----------------------------------
						tempx = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width / 2 + currentDoor.StileProfile + sa + currentDoor.WidthDeduct / 2;
						// tempLx is reused for the right leaf's stop length only after its rails
						// have been cut; it is recomputed at the top of the next door, so no other
						// door sees this value.
						tempLx = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width - currentDoor.StileProfile - currentDoor.WidthDeduct / 2 - sa - tempx;
						AddCutPart2(ref oCut, elevation, "Door Horizontal Glass Stop", sa, 0);
						oCut.Label = "drgsT" + sTempPanel + "b";
						oCut.LeftX = tempx;
						oCut.TopLeftY = currentDoor.Height - currentDoor.HeightDeduct / 2 - currentDoor.TopRailProfile;
						oCut.LengthX = tempLx;
						oCut.LengthY = 0;
						oCut.PanelNumber = iTempPanel;
						//---------------------------------------------------------------------------
						//------------------------ HOR. GSTOP BOT RT OF PAIR -----------------------------------
						AddCutPart2(ref oCut, elevation, "Door Horizontal Glass Stop", sa, 0);
						oCut.Label = "drgsB" + sTempPanel + "b";
						oCut.LeftX = tempx;
						oCut.TopLeftY = sa + currentDoor.BottomRailProfile + currentDoor.BottomDoorGap + currentDoor.HeightDeduct / 2;
						oCut.LengthX = tempLx;
						oCut.LengthY = 0;
						oCut.PanelNumber = iTempPanel;
						//----------------------------------------------------------------------------

						if (currentDoor.MidRailProfile > 0)
						{
							//------ VER. GSTOP LEFT TOP RT OF PAIR AT MID RAIL HT (X) -------------
							AddCutPart2(ref oCut, elevation, "Door Vertical Glass Stop", sa, 0);
							oCut.Label = "drgsL" + sTempPanel + "b1";
							// The left vertical stop of the right leaf is placed against the
							// meeting stile, past the middle of the panel.
							oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width / 2 + currentDoor.StileProfile + currentDoor.WidthDeduct / 2;
							oCut.TopLeftY = currentDoor.Height - currentDoor.HeightDeduct / 2 - currentDoor.TopRailProfile;
							oCut.LengthX = 0;
							oCut.LengthY = oCut.TopLeftY - (currentDoor.MidRailCenterline + currentDoor.MidRailProfile / 2 + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap);
							oCut.LengthY = Round16th(elevation, oCut.LengthY);
							oCut.PanelNumber = iTempPanel;

							//---------------------------------------------------------------------

							AddCutPart2(ref oCut, elevation, "Door Vertical Glass Stop", sa, 0);
							oCut.Label = "drgsR" + sTempPanel + "b1";
							// The right vertical stop sits one stop profile inside the outer hinge
							// stile.
							oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width - currentDoor.StileProfile - sa - currentDoor.WidthDeduct / 2;
							oCut.TopLeftY = currentDoor.Height - currentDoor.HeightDeduct / 2 - currentDoor.TopRailProfile;
							oCut.LengthX = 0;
							oCut.LengthY = oCut.TopLeftY - (currentDoor.MidRailCenterline + currentDoor.MidRailProfile / 2 + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap);
							oCut.LengthY = Round16th(elevation, oCut.LengthY);
							oCut.PanelNumber = iTempPanel;
							//---------------------------------------------------------------------

							//------ HOR. GSTOP BOT RG OF PAIR AT MID RAIL HT (X) -------------
							AddCutPart2(ref oCut, elevation, "Door Horizontal Glass Stop", sa, 0);
							oCut.Label = "drgsB" + sTempPanel + "b1";
							oCut.LeftX = tempx;
							oCut.TopLeftY = currentDoor.MidRailCenterline + currentDoor.MidRailProfile / 2 + sa + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap;
							oCut.LengthX = tempLx;
							oCut.LengthY = 0;
							oCut.PanelNumber = iTempPanel;
							//---------------------------------------------------------------------

							//------ VER. GSTOP LEFT BOT RG OF PAIR AT MID RAIL HT (Y) -------------
							AddCutPart2(ref oCut, elevation, "Door Vertical Glass Stop", sa, 0);
							oCut.Label = "drgsL" + sTempPanel + "b2";
							oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width / 2 + currentDoor.StileProfile + currentDoor.WidthDeduct / 2;
							oCut.TopLeftY = currentDoor.MidRailCenterline - currentDoor.MidRailProfile / 2 + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap;
							oCut.LengthX = 0;
							oCut.LengthY = oCut.TopLeftY - (currentDoor.BottomRailProfile + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap);
							oCut.LengthY = Round16th(elevation, oCut.LengthY);
							oCut.PanelNumber = iTempPanel;

							//---------------------------------------------------------------------

							AddCutPart2(ref oCut, elevation, "Door Vertical Glass Stop", sa, 0);
							oCut.Label = "drgsR" + sTempPanel + "b2";
							oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width - currentDoor.StileProfile - sa - currentDoor.WidthDeduct / 2;
							oCut.TopLeftY = currentDoor.MidRailCenterline - currentDoor.MidRailProfile / 2 + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap;
							oCut.LengthX = 0;
							oCut.LengthY = oCut.TopLeftY - (currentDoor.BottomRailProfile + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap);
							oCut.LengthY = Round16th(elevation, oCut.LengthY);
							oCut.PanelNumber = iTempPanel;

							// ------------------------------------------------------------
							//------ HOR. GSTOP TOP RG OF PAIR AT MID RAIL HT (Y) -------------
							AddCutPart2(ref oCut, elevation, "Door Horizontal Glass Stop", sa, 0);
							oCut.Label = "drgsT" + sTempPanel + "b2";
							oCut.LeftX = tempx;
							oCut.TopLeftY = currentDoor.MidRailCenterline - currentDoor.MidRailProfile / 2 + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap;
							oCut.LengthX = tempLx;
							oCut.LengthY = 0;
							oCut.PanelNumber = iTempPanel;

							//---------------------------------------------------------------------
						}
						else
						{
							//---------------------------- STILE VERT GSTOP RT PAIR-----------------------------

							AddCutPart2(ref oCut, elevation, "Door Vertical Glass Stop", sa, 0);
							oCut.Label = "drgsL" + sTempPanel + "b";
							oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width / 2 + currentDoor.StileProfile + currentDoor.WidthDeduct / 2;
							oCut.TopLeftY = currentDoor.Height - currentDoor.TopRailProfile - currentDoor.HeightDeduct / 2;
							oCut.LengthX = 0;
							oCut.LengthY = oCut.TopLeftY - (currentDoor.BottomRailProfile + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap);
							oCut.LengthY = Round16th(elevation, oCut.LengthY);
							oCut.PanelNumber = iTempPanel;

							//---------------------------------------------------------------------

							AddCutPart2(ref oCut, elevation, "Door Vertical Glass Stop", sa, 0);
							oCut.Label = "drgsR" + sTempPanel + "b";
							oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width - sa - currentDoor.StileProfile - currentDoor.WidthDeduct / 2;
							oCut.TopLeftY = currentDoor.Height - currentDoor.TopRailProfile - currentDoor.HeightDeduct / 2;
							oCut.LengthX = 0;
							oCut.LengthY = oCut.TopLeftY - (currentDoor.BottomRailProfile + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap);
							oCut.PanelNumber = iTempPanel;

							// ---------------------------------------------------------------------
						}
					}
				}
				else
				{
					// A single leaf uses the whole width: two stiles and the full deduction come
					// off. Example: Width 36, StileProfile 2, WidthDeduct 0.25 gives 31.75.
					tempLx = currentDoor.Width - currentDoor.StileProfile * 2 - currentDoor.WidthDeduct;
					tempx = g_pPanBeginX[currentDoor.Panel] + currentDoor.StileProfile + currentDoor.WidthDeduct / 2;
					daylightx = (dFr.IsSubFrame ? dFr.LeftJambProfile : 0) + tempx + sa - currentDoor.HorizontalAddToDaylight / 2;
					// Glass width is the rail length minus a stop on each side. Example: 31.75 - 1
					// = 30.75 with a stop of 0.5.
					daylightWidth = tempLx - sa * 2;
					//----------------------------- STILE LEFT-------------------------------------

					string n = (currentDoor.Hinge == "Left" ? "Door Hinge Stile" : "Door Lock Stile");
					AddCutPart2(ref oCut, elevation, n, currentDoor.StileProfile, 0);
					oCut.Label = "drStileL" + sTempPanel;
					oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.WidthDeduct / 2;
					oCut.TopLeftY = tempy;
					oCut.LengthX = 0;
					oCut.LengthY = tempLy;
					oCut.PanelNumber = iTempPanel;
					//--------------------------------------------------------------------------------------------

					n = (currentDoor.Hinge == "Right" ? "Door Hinge Stile" : "Door Lock Stile");
					AddCutPart2(ref oCut, elevation, n, currentDoor.StileProfile, 0);
					oCut.Label = "drStileR" + sTempPanel;
					oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width - currentDoor.StileProfile - currentDoor.WidthDeduct / 2;
					// Equals tempy; the right stile's top is the door height less half the
					// deduction.
					oCut.TopLeftY = currentDoor.Height - currentDoor.HeightDeduct / 2;
					oCut.LengthX = 0;
					oCut.LengthY = tempLy;
					oCut.PanelNumber = iTempPanel;
					//--------------------------------------------------------------------------------------------

					//----------------------------- TOP RAIL -------------------------------------
					AddCutPart2(ref oCut, elevation, "Door Top Rail", currentDoor.TopRailProfile, 0);
					oCut.Label = "drTop" + sTempPanel;
					oCut.LeftX = tempx;
					// Equals tempy, so the top rail shares its upper edge with the stiles.
					oCut.TopLeftY = currentDoor.Height - currentDoor.HeightDeduct / 2;
					oCut.LengthX = tempLx;
					oCut.LengthY = 0;
					oCut.PanelNumber = iTempPanel;

					//--------------------------------------------------------------------------------------------

					//----------------------------- MID RAIL -------------------------------------
					if (currentDoor.MidRailProfile > 0)
					{
						AddCutPart2(ref oCut, elevation, "Door Mid Rail", currentDoor.MidRailProfile, 0);
						oCut.Label = "drMid" + sTempPanel;
						oCut.LeftX = tempx;
						oCut.TopLeftY = currentDoor.MidRailCenterline + currentDoor.MidRailProfile / 2 + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap;
						oCut.LengthX = tempLx;
						oCut.LengthY = 0;
						oCut.PanelNumber = iTempPanel;

						//--------------------------------------------------------------------------------------------
						//----------------------------- HORIZONTAL LITES -------------------------------------

						daylighty = currentDoor.Height - currentDoor.BottomDoorGap - currentDoor.HeightDeduct;
						daylighty = daylighty - currentDoor.TopRailProfile - sa - (currentDoor.MidRailCenterline + currentDoor.MidRailProfile / 2 + sa);
						daylighty += currentDoor.VerticalAddToDaylight;
						// Glass labels on a single door reuse the "a" suffix of a pair's left
						// leaf, so "1a" and "2a" are the upper and lower lites.
						CutDoorGlass(elevation, daylightx, daylightWidth + currentDoor.HorizontalAddToDaylight, currentDoor.Height - currentDoor.HeightDeduct / 2 - currentDoor.TopRailProfile - sa + currentDoor.VerticalAddToDaylight / 2, daylighty, iTempPanel, "1" + "a");
						daylighty = currentDoor.MidRailCenterline - currentDoor.MidRailProfile / 2 - currentDoor.BottomRailProfile - sa * 2 + currentDoor.VerticalAddToDaylight;
						CutDoorGlass(elevation, daylightx, daylightWidth + currentDoor.HorizontalAddToDaylight, currentDoor.MidRailCenterline + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap - currentDoor.MidRailProfile / 2 - sa + currentDoor.VerticalAddToDaylight / 2, daylighty, iTempPanel, "2" + "a");
					}
					else
					{
						daylighty = currentDoor.Height - currentDoor.BottomDoorGap - currentDoor.HeightDeduct - currentDoor.TopRailProfile - sa - (currentDoor.BottomRailProfile + sa);
						daylighty += currentDoor.VerticalAddToDaylight;
						CutDoorGlass(elevation, daylightx, daylightWidth + currentDoor.HorizontalAddToDaylight, currentDoor.Height - currentDoor.HeightDeduct / 2 - currentDoor.TopRailProfile - sa + currentDoor.VerticalAddToDaylight / 2, daylighty, iTempPanel, "1" + "a");
					}
					//--------------------------------------------------------------------------------------------
					//----------------------------- BOTTOM RAIL -------------------------------------
					AddCutPart2(ref oCut, elevation, "Door Bottom Rail", currentDoor.BottomRailProfile, 0);
					oCut.Label = "drBott" + sTempPanel;
					oCut.LeftX = tempx;
					oCut.TopLeftY = currentDoor.BottomRailProfile + currentDoor.BottomDoorGap + currentDoor.HeightDeduct / 2;
					oCut.LengthX = tempLx;
					oCut.LengthY = 0;
					oCut.PanelNumber = iTempPanel;

					//--------------------------------------------------------------------------------------------

					if (sa > 0)
					{

						//----------------------------- HOR. GSTOP TOP-------------------------------------
						tempx = g_pPanBeginX[currentDoor.Panel] + currentDoor.StileProfile + sa + currentDoor.WidthDeduct / 2;
						// Stop length between the two vertical stops. Example: begin 0, Width 36,
						// StileProfile 2, stop 0.5, WidthDeduct 0.25 gives 33.375 - 2.625 = 30.75,
						// matching the glass width.
						tempLx = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width - currentDoor.StileProfile - sa - currentDoor.WidthDeduct / 2 - tempx;

						AddCutPart2(ref oCut, elevation, "Door Horizontal Glass Stop", sa, 0);
						oCut.Label = "drgsT" + sTempPanel;
						oCut.LeftX = tempx;
						oCut.TopLeftY = currentDoor.Height - currentDoor.HeightDeduct / 2 - currentDoor.TopRailProfile;
						oCut.LengthX = tempLx;
						oCut.LengthY = 0;
						oCut.PanelNumber = iTempPanel;

						//--------------------------------------------------------------------------------------------

						//----------------------------- HOR. GSTOP BOTTOM-------------------------------------
						AddCutPart2(ref oCut, elevation, "Door Horizontal Glass Stop", sa, 0);
						oCut.Label = "drgsB" + sTempPanel;
						oCut.LeftX = tempx;
						oCut.TopLeftY = sa + currentDoor.BottomRailProfile + currentDoor.BottomDoorGap + currentDoor.HeightDeduct / 2;
						oCut.LengthX = tempLx;
						oCut.LengthY = 0;
						oCut.PanelNumber = iTempPanel;

						//--------------------------------------------------------------------------------------------
						if (currentDoor.MidRailProfile > 0)
						{

							//--- VER. GSTOP LEFT TOP AT MID RAIL HT (X) ------------------------------
							AddCutPart2(ref oCut, elevation, "Door Vertical Glass Stop", sa, 0);
							oCut.Label = "drgsL" + sTempPanel + "a1";
							oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.StileProfile + currentDoor.WidthDeduct / 2;
							oCut.TopLeftY = currentDoor.Height - currentDoor.HeightDeduct / 2 - currentDoor.TopRailProfile;
							oCut.LengthX = 0;
							// Same span as the pair's upper vertical stops: from under the top
							// rail to the mid rail's top edge.
							oCut.LengthY = oCut.TopLeftY - (currentDoor.MidRailCenterline + currentDoor.MidRailProfile / 2 + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap);
							oCut.PanelNumber = iTempPanel;

							//--------------------------------------------------------------------------------------------

							//--- VER. GSTOP RIGHT TOP AT MID RAIL HT (X) ------------------------------
							AddCutPart2(ref oCut, elevation, "Door Vertical Glass Stop", sa, 0);
							oCut.Label = "drgsR" + sTempPanel + "a1";
							// Against the right stile, one stop profile in, so the stop fills the
							// space between the glass edge and the stile.
							oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width - currentDoor.StileProfile - sa - currentDoor.WidthDeduct / 2;
							oCut.TopLeftY = currentDoor.Height - currentDoor.HeightDeduct / 2 - currentDoor.TopRailProfile;
							oCut.LengthX = 0;
							oCut.LengthY = oCut.TopLeftY - (currentDoor.MidRailCenterline + currentDoor.MidRailProfile / 2 + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap);
							oCut.PanelNumber = iTempPanel;
							//---------------------------------------------------------------------------

							//--- HOR. GSTOP BOTTOM TOP AT MID RAIL HT (Y) ------------------------------
							AddCutPart2(ref oCut, elevation, "Door Horizontal Glass Stop", sa, 0);
							oCut.Label = "drgsB" + sTempPanel + "a1";
							oCut.LeftX = tempx;
							oCut.TopLeftY = currentDoor.MidRailCenterline + currentDoor.MidRailProfile / 2 + sa + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap;
							oCut.LengthX = tempLx;
							oCut.LengthY = 0;
							oCut.PanelNumber = iTempPanel;
							//--------------------------------------------------------------------------------------------

							//--- VER. GSTOP LEFT BOTTOM AT MID RAIL HT (Y) ------------------------------
							AddCutPart2(ref oCut, elevation, "Door Vertical Glass Stop", sa, 0);
							oCut.Label = "drgsL" + sTempPanel + "a2";
							oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.StileProfile + currentDoor.WidthDeduct / 2;
							oCut.TopLeftY = currentDoor.MidRailCenterline - currentDoor.MidRailProfile / 2 + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap;
							oCut.LengthX = 0;
							// Lower vertical stop length is the mid rail's underside minus the
							// bottom rail's top edge. Example: 34.625 - 4.625 = 30.
							oCut.LengthY = oCut.TopLeftY - (currentDoor.BottomRailProfile + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap);
							oCut.PanelNumber = iTempPanel;

							//--------------------------------------------------------------------------------------------

							//--- VER. GSTOP RIGHT BOTTOM AT MID RAIL HT (Y) ------------------------------
							AddCutPart2(ref oCut, elevation, "Door Vertical Glass Stop", sa, 0);
							oCut.Label = "drgsR" + sTempPanel + "a2";
							oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width - currentDoor.StileProfile - sa - currentDoor.WidthDeduct / 2;
							oCut.TopLeftY = currentDoor.MidRailCenterline - currentDoor.MidRailProfile / 2 + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap;
							oCut.LengthX = 0;
							oCut.LengthY = oCut.TopLeftY - (currentDoor.BottomRailProfile + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap);
							oCut.PanelNumber = iTempPanel;

							//--------------------------------------------------------------------------------------------

							//--- HOR. GSTOP TOP AT MID RAIL HT (Y) ------------------------------
							AddCutPart2(ref oCut, elevation, "Door Horizontal Glass Stop", sa, 0);
							oCut.Label = "drgsT" + sTempPanel + "a2";
							oCut.LeftX = tempx;
							oCut.TopLeftY = currentDoor.MidRailCenterline - currentDoor.MidRailProfile / 2 + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap;
							oCut.LengthX = tempLx;
							oCut.LengthY = 0;
							oCut.PanelNumber = iTempPanel;

							//--------------------------------------------------------------------------------------------
						}
						else
						{


							//--------------------------------- STILE VERT GSTOP--------------------------------
							AddCutPart2(ref oCut, elevation, "Door Vertical Glass Stop", sa, 0);
							oCut.Label = "drgsL" + sTempPanel + "a";
							oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.StileProfile + currentDoor.WidthDeduct / 2;
							oCut.TopLeftY = currentDoor.Height - currentDoor.TopRailProfile - currentDoor.HeightDeduct / 2;
							oCut.LengthX = 0;
							// Full-height vertical stop between the top and bottom rails. Example:
							// 81.875 - 4.625 = 77.25.
							oCut.LengthY = oCut.TopLeftY - (currentDoor.BottomRailProfile + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap);
							oCut.PanelNumber = iTempPanel;

							//--------------------------------------------------------------------------

							AddCutPart2(ref oCut, elevation, "Door Vertical Glass Stop", sa, 0);
							oCut.Label = "drgsR" + sTempPanel + "a";
							oCut.LeftX = g_pPanBeginX[currentDoor.Panel] + currentDoor.Width - sa - currentDoor.StileProfile - currentDoor.WidthDeduct / 2;
							oCut.TopLeftY = currentDoor.Height - currentDoor.TopRailProfile - currentDoor.HeightDeduct / 2;
							oCut.LengthX = 0;
							oCut.LengthY = oCut.TopLeftY - (currentDoor.BottomRailProfile + currentDoor.HeightDeduct / 2 + currentDoor.BottomDoorGap);
							oCut.PanelNumber = iTempPanel;

							//---------------------------------------------------------------------
						}
					}
				}


			}
		}			

        /// <summary>
        /// Produces one "door glass" piece from a top-left corner, a width and a height, as
        /// computed by CutDoors; the piece string is appended after "#" in the label.
        /// </summary>
        private void CutDoorGlass(Elevation oElevation,
			double pTempX,
			double pTempLX,
			double pTempY,
			double pTempLY,
			int iTempPanel,
			string sPiece)
        {
			// Local rather than shared: the new piece is reached only through the ref argument of
			// AddCutPart2.
			AssemblyCut oCut = null;
			// The fourth argument is the unrounded width; Profile is set to 0 further down
			// regardless.
			AddCutPart2(ref oCut, oElevation, "door glass", pTempLX, 0);
			// Example: panel 3 and piece "2b" give the label "gDr3#2b".
			oCut.Label = "gDr" + iTempPanel.ToString() + "#" + sPiece;
			// Glass is always flat here: slope and profile are both 0.
			oCut.Slope = 0;
			// Only the x position is left unrounded; width, top y and height all go through
			// Round16th.
			oCut.LeftX = pTempX;
			oCut.LengthX = Round16th(oElevation, pTempLX);
			oCut.TopLeftY = Round16th(oElevation, pTempY);
			oCut.LengthY = Round16th(oElevation, pTempLY);
			oCut.Profile = 0;
			oCut.PanelNumber = iTempPanel;
        }
	}
}
