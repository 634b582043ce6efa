/*
 * Builds one elevation's cut list of lengths to be cut and its list of miscellaneous counted or
 * lineal parts from precomputed elevation metadata, and separately merges saved user changes into
 * a generated cut list. CreateElevationPartListsFromMetadata walks receptors, horizontal runs,
 * verticals, lite stops, entrances, lite accessories and glazing edges in turn. Every helper
 * appends into the same two lists passed down to it, choosing a cut, a counted item or a lineal
 * item from each job part's Handling. Parts missing from jobParts or with the wrong Handling are
 * reported to the injected error list and skipped, while some missing metadata throws. Once all
 * parts are generated, equal-key cuts are merged, quantities are scaled by the elevation quantity,
 * finishes are set and over-long break-anywhere cuts are split into stock-sized pieces.
 */
using DoorFrameComponent = FendeVio.Models.Assemblies.DoorFrameAssembly;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Models.Assemblies;

namespace FendeVio.Core.Processing
{
	/// <summary>
	/// Keeps no state between calls except the error list, so one instance can serve many
	/// elevations; each call builds fresh lists.
	/// </summary>
	public class CutListGenerator : ICutListGenerator
	{
		/// <summary>
		/// Label format for vertical cuts, filled with the vertical's position among non-excluded
		/// verticals, so the first one is "v0".
		/// </summary>
		private const string VERTICAL_LABEL_FORMAT = "v{0}";
		private const string VERTICAL_PRESSUREPLATE_LABEL_FORMAT = "v{0}.pp";
		private const string VERTICAL_FACEPLATE_LABEL_FORMAT = "v{0}.fc";
		/// <summary>
		/// FRAGMENT_FORMAT appends a 1-based fragment number, as in "v2#1", while
		/// EXACT_CUT_INDEX_FORMAT appends a 0-based index, as in "v2_0".
		/// </summary>
		private const string FRAGMENT_FORMAT = "#{0}";
		private const string EXACT_CUT_INDEX_FORMAT = "_{0}";

		/// <summary>
		/// Receptor labels take a running index over the fragments of all the receptor's runs,
		/// giving "hr-0", "hr-1" and so on.
		/// </summary>
		private const string SILL_RECEPTOR_LABEL_FORMAT = "sr-{0}";
		private const string HEAD_RECEPTOR_LABEL_FORMAT = "hr-{0}";

		/// <summary>
		/// Back-member labels take the horizontal's RowNumber and start panel number ("h-r2.p5");
		/// pressure plate and face cover labels take the row's position in HorizontalRows and a
		/// fragment index ("h.pp-r1#0").
		/// </summary>
		private const string HORIZONTAL_BACKMEMBER_LABEL_FORMAT = "h-r{0}.p{1}";
		private const string HORIZONTAL_PRESSUREPLATE_LABEL_FORMAT = "h.pp-r{0}#{1}";
		private const string HORIZONTAL_FACECOVER_LABEL_FORMAT = "h.fc-r{0}#{1}";

		private const double NO_LENGTH_ADJUSTMENT = 0.0;

		/// <summary>
		/// Receives every missing-part and wrong-handling problem found during generation; the
		/// generators record the problem and carry on with the next part instead of stopping.
		/// </summary>
		private readonly IErrorListService _errorList;

		public CutListGenerator(IErrorListService errorList)
		{
			_errorList = errorList;
		}

		/// <summary>
		/// Returns both lists for one elevation, already scaled by elevation.Quantity. jobParts is
		/// keyed by part number, and every part number that reaches the cut list must be in it,
		/// because the finish and split step looks parts up with the indexer. Generation order
		/// decides list positions and which item survives when equal keys are merged, since the
		/// first item of each key is kept.
		/// </summary>
		public (List<CutListItem> cutList, List<MiscPartListItem> miscParts) CreateElevationPartListsFromMetadata(
			Job job,
			Dictionary<string, Part> jobParts,
			ElevationMetadata elevationMetadata,
			Elevation elevation)
		{

			var cutList = new List<CutListItem>();
			var miscParts = new List<MiscPartListItem>();

			// The head receptor is done before the sill; a null receptor returns without adding
			// anything.
			GenerateReceptorParts(elevationMetadata, elevationMetadata.HeadReceptor, jobParts, cutList, miscParts,
				HEAD_RECEPTOR_LABEL_FORMAT, "HeadReceptor");

			GenerateReceptorParts(elevationMetadata, elevationMetadata.SillReceptor, jobParts, cutList, miscParts,
				SILL_RECEPTOR_LABEL_FORMAT, "SillReceptor");

			// Non-excluded horizontals are flattened from all panels and then grouped by
			// HorizontalGroupId below, so each group yields back-member parts once, taken from its
			// first member.
			var movableHorizontals = elevationMetadata.Panels
				.SelectMany(p => p.Horizontals)
				.Where(h => !h.IsExcluded)
				.ToList();

			var framingSystem = elevationMetadata.FramingSystem;


			// Records each HorizontalGroupId whose back-member parts have been generated in the
			// loop below.
			var pressurePlateAssembliesInRow = new HashSet<string>();


			// Horizontal pressure plates are generated only when the framing system reports them;
			// a null framing system skips this block and the face cover block.
			if (elevationMetadata.FramingSystem?.HasPressurePlates == true)
			{
				foreach (var horizontalRow in elevationMetadata.HorizontalRows)
				{
					// IndexOf returns the first equal row, so rowIndex is the row's 0-based
					// position as long as the rows are distinct; it goes into the label, not
					// RowNumber.
					var rowIndex = elevationMetadata.HorizontalRows.IndexOf(horizontalRow);

					foreach (var run in horizontalRow.PressurePlateRuns)
					{
						GenerateHorizontalCoverOrPressurePlateParts(elevationMetadata,
							run.Assembly,
							jobParts,
							cutList,
							miscParts,
							HORIZONTAL_PRESSUREPLATE_LABEL_FORMAT,
							MemberType.P,
							run.Fragments,
							rowIndex);
					}
				}
			}

			if (elevationMetadata.FramingSystem?.HasFaceCovers == true)
			{
				foreach (var horizontalRow in elevationMetadata.HorizontalRows)
				{
					var rowIndex = elevationMetadata.HorizontalRows.IndexOf(horizontalRow);

					foreach (var run in horizontalRow.FaceCoverRuns)
					{
						GenerateHorizontalCoverOrPressurePlateParts(elevationMetadata,
							run.Assembly,
							jobParts,
							cutList,
							miscParts,
							HORIZONTAL_FACECOVER_LABEL_FORMAT,
							MemberType.FC,
							run.Fragments,
							rowIndex);

						// A run of N fragments has N - 1 joints: 3 fragments give 2 splices, and
						// an empty run gives 0, which GenerateSpliceParts treats as nothing to
						// add.
						var spliceCount = Math.Max(run.Fragments.Count - 1, 0);

						var assemblyName = run.Assembly.Name;

						GenerateSpliceParts(elevationMetadata,
							jobParts,
							miscParts,
							run.Assembly.SpliceParts,
							spliceCount,
							assemblyName);
					}
				}
			}


			// Only the first horizontal of each group is used for lengths and labels; the other
			// members of the group produce nothing.
			var horizontalsToGenerateParts = movableHorizontals.GroupBy(h => h.HorizontalGroupId);
			foreach (var horizontalGroup in horizontalsToGenerateParts)
			{
				var horizontalRun = horizontalGroup.First();
				// A group whose first horizontal has no back-member fragments produces no parts
				// and is not recorded in the set.
				if (horizontalRun.BackMemberFragments.Count == 0 || pressurePlateAssembliesInRow.Contains(horizontalGroup.Key))
				{
					continue;
				}

				pressurePlateAssembliesInRow.Add(horizontalGroup.Key);

				// A door header horizontal without a start panel gets the fixed label "h-r0.p1";
				// every other horizontal needs a start panel, and generation stops with an
				// exception without one.
				if (horizontalRun.ParentCommandId == "DoorHeaderHorizontal" && horizontalRun.StartPanel == null)
				{
					GenerateBackMemberPartsForHorizontalRun(
						elevationMetadata,
						horizontalRun,
						jobParts,
						cutList,
						miscParts,
						"h-r0.p1");
				}
				else
				{
					var startPanel = horizontalRun.StartPanel;
					if (startPanel == null)
					{
						throw new Exception("startPanel cannot be null");
					}

					// With RowNumber 2 and start panel number 5 the label is "h-r2.p5"; fragment
					// suffixes are added later when there is more than one fragment.
					GenerateBackMemberPartsForHorizontalRun(
						elevationMetadata,
						horizontalRun,
						jobParts,
						cutList,
						miscParts,
						string.Format(HORIZONTAL_BACKMEMBER_LABEL_FORMAT, horizontalRun.RowNumber, startPanel.Number)
					);
				}
			}


			// Excluded verticals are skipped without using up an index, so labels stay
			// consecutive: with the second of three verticals excluded, the third is labelled v1.
			var movableVerticals = elevationMetadata.Verticals.Where(v => !v.IsExcluded);
			var verticalIndex = 0;
			foreach (var vert in movableVerticals)
			{
				GenerateVerticalParts(elevationMetadata, vert, jobParts, cutList, miscParts, verticalIndex);
				verticalIndex++;
			}


			// Lite stop parts come first among the lite and entrance items; the empty label
			// argument is overwritten inside GenerateStopParts for each stop side.
			foreach (var lite in elevationMetadata.Lites)
			{
				GenerateStopParts(lite, jobParts, cutList, miscParts, elevationMetadata.ElevationId, "");
			}

			foreach (var adapter in elevationMetadata.Adaptors)
			{
				GenerateAdapterParts(adapter, jobParts, cutList, miscParts);
			}

			foreach (var panel in elevationMetadata.Panels)
			{
				// An entrance that spans several panels is generated once, from the panel flagged
				// as its first, so its parts are not repeated per panel.
				if (panel.Entrance != null && panel.IsFirstInEntrance)
				{
					// The list counts taken before the call mark where the entrance's own items
					// start, so only items appended by this call get flagged.
					var cutsBefore = cutList.Count;
					var miscsBefore = miscParts.Count;
					GenerateEntranceParts(elevationMetadata, panel.Entrance, jobParts, cutList, miscParts, elevationMetadata.ElevationId);
					// What the entrance added is marked, so reports can leave entrance parts out.
					cutList.Skip(cutsBefore).ToList().ForEach(c => c.IsEntranceRelated = true);
					miscParts.Skip(miscsBefore).ToList().ForEach(m => m.IsEntranceRelated = true);
				}
			}

			foreach (var lite in elevationMetadata.Lites)
			{
				GenerateLiteParts(lite, jobParts, cutList, miscParts);
			}

			// Counters per lite, shared by all glazing edges of that lite, so interior and
			// exterior adaptor labels keep counting across the lite's edges instead of restarting
			// per edge.
			var refCounters = new Dictionary<MetaLite, int>();

			if (framingSystem != null)
			{
				// The first GlazingGasket lineal component, if the system has one, supplies the
				// gasket for edges whose glazing option has none.
				var gasketComponent = framingSystem.LinealComponents
					.FirstOrDefault(lc => lc.Type == LinealComponentType.GlazingGasket);

				// For each glazing edge, a gasket comes from the edge's own glazing option when it
				// has one. Otherwise it falls back to the framing system's GlazingGasket lineal
				// component, if that exists.
				foreach (var edge in elevationMetadata.Adaptors)
				{
					if (edge.HasGasket)
					{
						AddGlazingGasketCut(jobParts, miscParts, framingSystem, edge, elevation);
					}
					else if (gasketComponent != null)
					{
						AddFallbackGlazingGasketCut(jobParts, miscParts, framingSystem, edge, gasketComponent, elevation);
					}

					// Adaptor cuts and setting blocks are decided on their own flags, whichever
					// gasket path ran above.
					if (edge.HasAdaptor)
					{
						AddAdaptorCuts(jobParts, cutList, framingSystem, edge, refCounters, elevation);
					}

					if (edge.HasSettingBlock)
					{
						AddSettingBlocks(jobParts, miscParts, edge, elevation);
					}
				}

				// Each frame perimeter part must be a Measure part and becomes one lineal item
				// whose length is the perimeter times the part's Quantity, e.g. 400 × 2 gives one
				// item 800 long with quantity 1.
				var perimeterDesignSpacerComponent = framingSystem.LinealComponents
					.FirstOrDefault(lc => lc.Type == LinealComponentType.FramePerimeter);

				if (perimeterDesignSpacerComponent != null)
				{
					foreach (var part in perimeterDesignSpacerComponent.Parts)
					{
						if (!jobParts.TryGetValue(part.PartNumber, out var jobPart))
						{
							_errorList.AddElevationError(elevation.Id, "E005", ErrorSeverity.Error,
								part.PartNumber,
								"Frame Perimeter");
							continue;
						}

						if (jobPart.Handling != PartHandling.Measure)
						{
							_errorList.AddElevationError(elevation.Id, "F001", ErrorSeverity.Error,
								part.PartNumber,
								"Frame Perimeter",
								PartHandling.Measure.ToString(),
								jobPart.Handling.ToString());
							continue;
						}

						var frameWidth = elevationMetadata.ElevationMinusCaulkRegionPerimeter;

						miscParts.Add(CreateLinealMiscPart(part.PartNumber, frameWidth * part.Quantity));
					}
				}

				// Only the first PerElevation accessory list is used; its parts are counted items
				// taken as listed and scaled by the elevation quantity at the end.
				var flexibleFrameComponent = framingSystem.AccessoryLists
					.FirstOrDefault(al => al.Type == AccessoryType.PerElevation);

				if (flexibleFrameComponent != null)
				{
					foreach (var p in flexibleFrameComponent.AccessoryParts)
					{
						miscParts.Add(new MiscPartListItem()
						{
							PartNumber = p.PartNumber,
							Quantity = p.Quantity
						});
					}
				}
			}

			// The elevation is attached before grouping, so every item that survives the merge
			// already carries it.
			cutList.ForEach(c => c.Elevation = elevation);
			// ToDictionary throws ArgumentException if two finishes share an Id.
			var finishesById = job.Finishes.ToDictionary(f => f.Id);

			// group all cut list items to group parts with same attributes
			var groupedCutListItems = cutList.GroupBy(e => e.Key);
			var mergedCutList = new List<CutListItem>();

			foreach (var grp in groupedCutListItems)
			{
				// Items that share a Key collapse into the first one with their quantities summed:
				// three items with quantities 1, 1 and 2 become one item of 4, and the first item
				// is changed in place.
				if (grp.Count() > 1)
				{
					var duplicateCombinedQty = grp.Sum(f => f.Quantity);
					var mergedItemWithCombinedQty = grp.First();
					mergedItemWithCombinedQty.Quantity = duplicateCombinedQty;
					mergedCutList.Add(mergedItemWithCombinedQty);
				}
				else if (grp.Count() == 1)
				{
					mergedCutList.Add(grp.First());
				}
			}
			cutList = mergedCutList;


			// split cuts longer than the usable stock length for parts which allow 'break anywhere'
			foreach (var cutListItem in cutList.ToList())
			{
				// Quantities scale by the number of identical elevations, e.g. 2 per elevation × 3
				// elevations = 6; items flagged modified, user-added or excluded keep their
				// quantity. The scaling happens before any split, on the original item.
				if (!cutListItem.IsModified
				    && cutListItem.IsAddedByUser == false
				    && cutListItem.IsExcluded == false)
				{
					cutListItem.Quantity *= elevation.Quantity;
				}

					// Every cut's part number must be in jobParts here; the indexer throws
					// KeyNotFoundException rather than reporting to the error list.
					var part = jobParts[cutListItem.PartNumber];
					// The cut is made in the finish the cut list shows for it: the elevation's,
					// else the job's, as the part is priced in it (a part with no price list has
					// none). Split pieces copy it.
					if (part.Prices != null)
						cutListItem.Finish = PartSelectionHelpers.DetermineFinishToUse(part, finishesById, elevation.FinishId ?? job.FinishId).Finish;
					// A break-anywhere part is capped at its stock length minus the clean-up cuts
					// that GetCleanUpCuts returns for both ends.
					if (part.AllowBreaksAnywhere)
					{
						var (cutTopAdj, cutBottomAdj) = part.GetCleanUpCuts(job);
						var cutTop = cutTopAdj;
						var cutBottom = cutBottomAdj;
						// For example stock 240 with clean-up cuts of 1 and 1 allows at most 238
						// per piece.
						var maxCutLength = part.Length - (cutTop + cutBottom);

						// A 500 cut with a 238 maximum becomes "X(1)" of 238 in place, then "X(2)"
						// of 238 and "X(3)" of 24 appended as new items, where X is the original
						// label.
						if (cutListItem.Length > maxCutLength)
						{
							var lenToDistribute = cutListItem.Length;
							lenToDistribute -= maxCutLength;
							cutListItem.Length = maxCutLength;

							var originalCutLabel = cutListItem.Label;
							cutListItem.Label = originalCutLabel + "(1)";

							// A maximum of zero or less would keep the remainder from shrinking,
							// so the loop below could not end; it throws instead, after the item's
							// length and label have already been changed.
							if (maxCutLength <= 0)
							{
								throw new InvalidOperationException($"Max cut length for part '{part.Length}' is less than or equal to 0.");
							}

							var counter = 2;
							// The remainder is handed out in steps of the maximum length; appended
							// pieces are not visited by the outer loop, because it runs over the
							// snapshot made by ToList, so they are neither scaled again nor split
							// again.
							while (lenToDistribute > 0)
							{
								var cut = Math.Min(maxCutLength, lenToDistribute);

								lenToDistribute -= cut;

								CutListItem newSplitCut = cutListItem.DeepCopy();
								newSplitCut.Length = cut;
								newSplitCut.Label = $"{originalCutLabel}({counter})";
								cutList.Add(newSplitCut);
								counter++;
							}
						}
					}
			}

			// Every misc part is scaled by the elevation quantity, with none of the flag checks
			// that cut items get.
			foreach (var miscPart in miscParts)
			{
				miscPart.Quantity *= elevation.Quantity;
			}

			return (cutList, miscParts);
		}



		/// <summary>
		/// Builds the fallback gasket from the framing system's gasket component for an edge whose
		/// glazing option has no gasket. The length is the daylight opening from DloP1 to DloP2
		/// plus an ATD chosen by direction, plus the allowance for each 12 units. Each gasket part
		/// must be a Measure part: a part missing from jobParts ends the method, while wrong
		/// handling skips only that part.
		/// </summary>
		private void AddFallbackGlazingGasketCut(Dictionary<string, Part> jobParts, List<MiscPartListItem> miscParts, FramingSystem framingSystem, MetaGlazing edge, LinealComponent gasketComponent, Elevation elevation)
		{
			var cutLength = edge.DloP1.DistanceTo(edge.DloP2);

			// An edge direction whose Y lies strictly between -0.5 and 0.5 counts as horizontal:
			// (1,0) takes HorizontalGasketATD, while (0,1) or (0.7,0.7) take VerticalGasketATD.
			if (edge.Direction.Y < 0.5 && edge.Direction.Y > -0.5)
				cutLength += framingSystem.HorizontalGasketATD;
			else
				cutLength += framingSystem.VerticalGasketATD;

			// The allowance is proportional to length: 48.5 with GasketAllowance 0.24 adds 48.5 /
			// 12 × 0.24 ≈ 0.97, giving about 49.47 before rounding.
			cutLength += (cutLength / 12 * framingSystem.GasketAllowance);
			// The fallback gasket length is rounded to a sixteenth after the allowance is
			// added.
			cutLength = MathEx.RoundToPrecision(cutLength, PRECISION_SIXTEENTH);

			foreach (var linealPart in gasketComponent.Parts)
			{
				if (!jobParts.TryGetValue(linealPart.PartNumber, out var jobPart))
				{
					_errorList.AddElevationError(elevation.Id, "E005", ErrorSeverity.Error,
						linealPart.PartNumber,
						"Glazing Gasket");
					return;
				}

				if (jobPart.Handling != PartHandling.Measure)
				{
					_errorList.AddElevationError(elevation.Id, "F001", ErrorSeverity.Error,
						jobPart.PartNumber,
						"Glazing Gasket",
						PartHandling.Measure.ToString(),
						jobPart.Handling.ToString());
					continue;
				}

				// Every item carries the same rounded length, with the lineal part's Quantity as
				// the item quantity.
				miscParts.Add(CreateLinealMiscPart(jobPart.PartNumber, cutLength, linealPart.Quantity));
			}
		}

		/// <summary>
		/// Requires a glazing option with a setting block and throws otherwise. Only an edge
		/// heading toward negative X and within 0.5 of horizontal in Y gets blocks: (-1,0) does,
		/// while (1,0) and (0,-1) do not. Each qualifying edge adds two counted blocks, which must
		/// be a Count part; a missing or wrongly handled part is reported and adds nothing.
		/// </summary>
		private void AddSettingBlocks(Dictionary<string, Part> jobParts, List<MiscPartListItem> miscParts, MetaGlazing edge, Elevation elevation)
		{
			if (edge.GlazingOption == null)
			{
				throw new InvalidOperationException("Cannot call this function on an edge that has no glazing option set.");
			}
			if (edge.GlazingOption.SettingBlock == null)
			{
				throw new InvalidOperationException("Cannot call this function on an edge that has no setting block.");
			}

			if (edge.Direction.X < 0 && edge.Direction.Y > -0.5 && edge.Direction.Y < 0.5)
			{
				if (!jobParts.TryGetValue(edge.GlazingOption.SettingBlock, out var jobPart))
				{
					_errorList.AddElevationError(elevation.Id, "E005", ErrorSeverity.Error,
						edge.GlazingOption.SettingBlock,
						"GlazingOption.SettingBlock");
					return;
				}

				if (jobPart.Handling != PartHandling.Count)
				{
					_errorList.AddElevationError(elevation.Id, "F001", ErrorSeverity.Error,
						jobPart.PartNumber,
						"GlazingOption.SettingBlock",
						PartHandling.Count.ToString(),
						jobPart.Handling.ToString());
					return;
				}

				miscParts.Add(CreateCountedMiscPart(jobPart.PartNumber, 2));
			}
		}

		/// <summary>
		/// Cuts the adaptor length for one glazing edge, once for the interior adaptor and once for
		/// the exterior adaptor, whichever the glazing option names. Only Optimize parts become
		/// cuts; other handlings add nothing here. A missing interior adaptor is reported and the
		/// exterior is still tried, while a missing exterior adaptor is reported and ends the
		/// method.
		/// </summary>
		private void AddAdaptorCuts(Dictionary<string, Part> jobParts, List<CutListItem> cuts, FramingSystem framingSystem, MetaGlazing edge, Dictionary<MetaLite, int> refCounters, Elevation elevation)
		{
			if (edge.AdapterP1 == null)
			{
				throw new InvalidOperationException("Cannot call this function when the edge has no adapter");
			}
			if (edge.GlazingOption == null)
			{
				throw new InvalidOperationException("Cannot call this function when the edge has no glazing option");
			}

			// The length runs from AdapterP1 to AdapterP2 and is rounded to a 64th here, then
			// rounded again at sixteenth precision by CreateCutListItem.
			var cutLength = edge.AdapterP1.DistanceTo(edge.AdapterP2);
			cutLength = MathEx.RoundTo64th(cutLength);

			// Each lite's counter starts at 0 the first time one of its edges is seen.
			if (!refCounters.ContainsKey(edge.Lite))
			{
				refCounters.Add(edge.Lite, 0);
			}

			var glazingOption = edge.GlazingOption;

			if (glazingOption.InteriorAdaptor != null)
			{
				if (!jobParts.TryGetValue(glazingOption.InteriorAdaptor, out var jobPart))
				{
					_errorList.AddElevationError(elevation.Id, "E005", ErrorSeverity.Error,
						glazingOption.InteriorAdaptor,
						"Interior Adapter");
				}
				else if (jobPart.Handling == PartHandling.Optimize)
				{
					var lite = edge.Lite;
					// The label uses the counter plus one, so a lite labelled L2 whose counter is
					// 1 gets "L2.adpt-int2-" followed by the edge's LabelDirection; the exterior
					// adaptor of the same edge then gets 3.
					var cutListItem = CreateCutListItem(AssemblyType.UNCATEGORIZED,
						jobPart.PartNumber,
						cutLength,
						$"{lite.LocationLabel}.adpt-int{refCounters[edge.Lite] + 1}-{edge.LabelDirection}",
						elevation.Id
						);
					cuts.Add(cutListItem);
					refCounters[edge.Lite] += 1;
				}
			}

			if (glazingOption.ExteriorAdaptor != null)
			{
				if (!jobParts.TryGetValue(glazingOption.ExteriorAdaptor, out var jobPart))
				{
					_errorList.AddElevationError(elevation.Id, "E005", ErrorSeverity.Error,
						glazingOption.ExteriorAdaptor,
						"Exterior Adapter");
					return;
				}

				if (jobPart.Handling == PartHandling.Optimize)
				{
					var lite = edge.Lite;
					var cutListItem = CreateCutListItem(AssemblyType.UNCATEGORIZED,
						jobPart.PartNumber,
						cutLength,
						$"{lite.LocationLabel}.adpt-ext{refCounters[edge.Lite] + 1}-{edge.LabelDirection}",
						elevation.Id
						);
					cuts.Add(cutListItem);
					refCounters[edge.Lite] += 1;
				}
			}
		}

		/// <summary>
		/// Builds the glazing option's own interior and exterior gaskets for an edge, with the same
		/// length rule as the fallback gasket but without its rounding step. Each gasket must be a
		/// Measure part and becomes one lineal item of quantity 1. A gasket missing from jobParts
		/// ends the method, so a missing interior gasket also skips the exterior one; wrong
		/// handling is reported with DisplayPartNumber and the method goes on.
		/// </summary>
		private void AddGlazingGasketCut(Dictionary<string, Part> jobParts, List<MiscPartListItem> miscParts, FramingSystem framingSystem, MetaGlazing edge, Elevation elevation)
		{
			var cutLength = edge.DloP1.DistanceTo(edge.DloP2);

			if (edge.Direction.Y < 0.5 && edge.Direction.Y > -0.5)
				cutLength += framingSystem.HorizontalGasketATD;

			else
				cutLength += framingSystem.VerticalGasketATD;

			cutLength += (cutLength / 12 * framingSystem.GasketAllowance);

			if (edge.GlazingOption == null)
			{
				throw new NullReferenceException("edge.GlazingOption is unexpectedly null.");
			}
			var glazingOption = edge.GlazingOption;

			if (glazingOption.InteriorGasket != null)
			{
				if (!jobParts.TryGetValue(glazingOption.InteriorGasket, out var jobPart))
				{
					_errorList.AddElevationError(elevation.Id, "E005", ErrorSeverity.Error,
						glazingOption.InteriorGasket,
						"Interior Gasket");
					return;
				}

				if (jobPart.Handling == PartHandling.Measure)
				{
					miscParts.Add(CreateLinealMiscPart(jobPart.PartNumber, cutLength));
				}
				else
				{
					_errorList.AddElevationError(elevation.Id, "F001", ErrorSeverity.Error,
						jobPart.DisplayPartNumber,
						"Interior Gasket",
						PartHandling.Measure.ToString(),
						jobPart.Handling.ToString());
				}
			}

			if (glazingOption.ExteriorGasket != null)
			{
				if (!jobParts.TryGetValue(glazingOption.ExteriorGasket, out var jobPart))
				{
					_errorList.AddElevationError(elevation.Id, "E005", ErrorSeverity.Error,
						glazingOption.ExteriorGasket,
						"Exterior Gasket");
					return;
				}

				if (jobPart.Handling == PartHandling.Measure)
				{
					miscParts.Add(CreateLinealMiscPart(jobPart.PartNumber, cutLength));
				}
				else
				{
					_errorList.AddElevationError(elevation.Id, "F001", ErrorSeverity.Error,
						jobPart.DisplayPartNumber,
						"Exterior Gasket",
						PartHandling.Measure.ToString(),
						jobPart.Handling.ToString());
				}
			}
		}



		/// For P and FC Members
		private void GenerateHorizontalCoverOrPressurePlateParts(ElevationMetadata elevationMetadata,
			AssemblyBaseWithProfile assembly,
			Dictionary<string, Part> jobParts,
			List<CutListItem> cuts,
			List<MiscPartListItem> miscParts,
			string labelFormat,
			MemberType memberType,
			List<MetaHorizontalFragment> fragments,
			int rowIndex
		)
		{
			// Only P and FC members are accepted. Each assembly part of that member produces parts
			// per fragment of the run, labelled with rowIndex and the fragment's FragmentIndex.
			if (memberType != MemberType.P && memberType != MemberType.FC)
			{
				throw new ArgumentException("This function only supports P and FC members", nameof(memberType));
			}

			var elevationId = elevationMetadata.ElevationId;

			// A run with no fragment list adds nothing and reports nothing.
			if (fragments == null)
			{
				return;
			}
			var partsInAssembly = assembly.AssemblyParts.Where(ap => ap.Member == memberType);
			foreach (var ap in partsInAssembly)
			{
				if (ap == null) continue;
				var found = jobParts.TryGetValue(ap.PartNumber, out var partInfo);
				if (!found)
				{
					_errorList.AddElevationError(elevationMetadata.ElevationId, "E005", ErrorSeverity.Error,
						ap.PartNumber,
						assembly.Name ?? "");
					continue;
				}

				// An exact-length part without spacing is cut once for the whole run rather than
				// per fragment, labelled with fragment 0 and index 0, e.g. "h.pp-r1#0_0". This
				// covers Optimize and Measure handling alike, and both go to the cut list.
				if (ap.ExactLength.HasValue && ap.SpacingPartEveryDistance <= 0)
				{
					if (partInfo!.Handling == PartHandling.Optimize || partInfo.Handling == PartHandling.Measure)
					{
						var label = string.Format(labelFormat, rowIndex, 0) + string.Format(EXACT_CUT_INDEX_FORMAT, 0);
						var cutListItem = CreateCutListItem(ap,
							partInfo.PartNumber,
							ap.ExactLength.Value,
							label,
							elevationId);
						cuts.Add(cutListItem);
						continue;
					}
				}

				for (int i = 0; i < fragments.Count; i++)
				{
					var fragment = fragments[i];
					// The fragment span comes from GetFarthestHorizontalPointsLength; length adds
					// the part's own adjustment, while lengthRaw, without it, feeds the
					// non-Optimize branch below.
					var lengthRaw = GetFarthestHorizontalPointsLength(assembly.Profile, fragment);
					var length = lengthRaw + ap.LengthAdjustment.GetValueOrDefault();
					// Count parts are counted over the adjusted length through spacing, or take
					// their plain Quantity when the part has no spacing.
					if (partInfo!.Handling == PartHandling.Count)
					{
						CalculateQuantityForCountTypeAndCreatePart(length, miscParts, ap, partInfo);
					}
					else if (partInfo.Handling == PartHandling.Optimize)
					{
						if (ap.ExactLength.HasValue)
						{
							if (ap.SpacingPartEveryDistance > 0)
							{
								// A spaced exact-length part becomes one cut of the exact length
								// whose quantity is the spaced count times the part quantity, e.g.
								// 5 positions × 2 = 10, replacing the quantity CreateCutListItem
								// set.
								int qty = GetQuantityForSpacedPart(ap, length);

								var label = string.Format(labelFormat, rowIndex, fragment.FragmentIndex);

								var cutListItem = CreateCutListItem(ap,
									partInfo.PartNumber,
									ap.ExactLength.Value,
									label,
									elevationId);
								cutListItem.Quantity = qty * ap.Quantity;
								cuts.Add(cutListItem);
							}
						}
						else
						{
							var label = string.Format(labelFormat, rowIndex, fragment.FragmentIndex);
							var cutListItem = CreateCutListItem(ap,
								partInfo.PartNumber,
								length,
								label,
								elevationId);
							cuts.Add(cutListItem);
						}
					}
					else
					{
						// The remaining handlings become lineal misc items; the spaced count here
						// is taken over lengthRaw, without the part's length adjustment.
						if (ap.ExactLength.HasValue)
						{
							if (ap.SpacingPartEveryDistance > 0)
							{
								int qty = GetQuantityForSpacedPart(ap, lengthRaw) * ap.Quantity;
								miscParts.Add(CreateLinealMiscPart(
									partInfo.PartNumber,
									ap.ExactLength.Value,
									qty
								));
							}
							else
							{
								miscParts.Add(CreateLinealMiscPart(
									partInfo.PartNumber,
									ap.ExactLength.Value,
									ap.Quantity
								));
							}
						}
						else
						{
							miscParts.Add(CreateLinealMiscPart(
								partInfo.PartNumber,
								lengthRaw * ap.Quantity
								));
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds each part of the lite's per-lite accessory list as a counted item with its listed
		/// quantity; a lite without that list adds nothing.
		/// </summary>
		private void GenerateLiteParts(MetaLite lite, Dictionary<string, Part> jobParts, List<CutListItem> cuts, List<MiscPartListItem> miscParts)
		{
			if (lite.PerLiteAccessories == null)
			{
				return;
			}

			foreach (var accPart in lite.PerLiteAccessories.AccessoryParts)
			{
				miscParts.Add(CreateCountedMiscPart(
						accPart.PartNumber,
						accPart.Quantity
						)
					);
			}
		}

		/// <summary>
		/// Generate the parts for a single vertical
		/// </summary>
		/// <param name="elevationMetadata"></param>
		/// <param name="metaVertical"></param>
		/// <param name="jobParts">the job parts</param>
		/// <param name="cuts">the cut list to add cuts to ....</param>
		/// <param name="miscParts">the misc list to add parts to</param>
		/// <param name="verticalIndex">zero-based index of current vertical cut list item</param>
		private void GenerateVerticalParts(ElevationMetadata elevationMetadata,
			MetaVertical metaVertical,
			Dictionary<string, Part> jobParts,
			List<CutListItem> cuts, List<MiscPartListItem> miscParts,
			int verticalIndex)
		{
			// Back members are generated for every vertical; pressure plate and face cover parts
			// follow only when the framing system reports them.
			GenerateVerticalBackMemberParts(elevationMetadata, metaVertical, jobParts, cuts, miscParts, verticalIndex);

			if (elevationMetadata.FramingSystem?.HasPressurePlates == true)
			{
				GenerateVerticalPressurePlateParts(elevationMetadata, metaVertical, jobParts, cuts, miscParts, verticalIndex);
			}

			if (elevationMetadata.FramingSystem?.HasFaceCovers == true)
			{
				GenerateVerticalFaceCoverParts(elevationMetadata, metaVertical, jobParts, cuts, miscParts, verticalIndex);
			}

			if (metaVertical.GlazingOption != null)
			{
				var glazingOption = metaVertical.GlazingOption;

				// Adaptor runs are (start, end) pairs; sorting by start makes the 1-based label
				// number follow position, so "v0.int-adpt1" is the run with the smallest start.
				var sortedRuns = metaVertical.AdaptorRuns.OrderBy(r => r.Item1).ToList();

				for (int i = 0; i < sortedRuns.Count; i++)
				{
					var run = sortedRuns[i];
					var length = run.Item2 - run.Item1;

					if (glazingOption.InteriorAdaptor != null)
					{
						var cutListItem = CreateCutListItem(
							AssemblyType.UNCATEGORIZED,
							glazingOption.InteriorAdaptor,
							length,
							$"{string.Format(VERTICAL_LABEL_FORMAT, verticalIndex)}.int-adpt{i + 1}",
							elevationMetadata.ElevationId
						);

						cuts.Add(cutListItem);
					}

					if (glazingOption.Fastener != null && glazingOption.FastenerSpacing > 0)
					{
						// Fasteners are spaced along the run less the end distance at both ends,
						// plus one: a length of 60, end distance 3 and spacing 12 give ceil(54 /
						// 12) + 1 = 6.
						var d = length - glazingOption.FastenerDistanceFromEnds * 2;
						var qty = (Math.Ceiling(d / glazingOption.FastenerSpacing) + 1);
						var miscPart = new MiscPartListItem
						{
							PartNumber = glazingOption.Fastener,
							Quantity = qty,
						};
						miscParts.Add(miscPart);
					}

					if (glazingOption.InteriorGasket != null)
					{
						var framingSystem = elevationMetadata.FramingSystem;
						if (framingSystem == null)
						{
							throw new NullReferenceException("elevationMetadata.FramingSystem is unexpectedly null.");
						}

						// The gasket length is the run less the vertical adaptor ATD plus the
						// vertical gasket ATD, then the allowance per 12 units; each item carries
						// quantity 2.
						var g = length - framingSystem.VerticalAdatporATD
								+ (framingSystem.VerticalGasketATD);
						g += (g / 12 * framingSystem.GasketAllowance);

						miscParts.Add(
							CreateLinealMiscPart(glazingOption.InteriorGasket, g, 2));
					}
				}
			}
		}

		private void GenerateVerticalBackMemberParts(ElevationMetadata elevationMetadata,
			MetaVertical metaVertical,
			Dictionary<string, Part> jobParts,
			List<CutListItem> cuts,
			List<MiscPartListItem> miscParts,
			int verticalIndex)
		{
			// Every vertical must have an assembly, else this throws. Each part with Member B goes
			// to the counted, optimized or measured generator by its Handling; other handlings add
			// nothing. Splice parts follow once per vertical from the back-member fragments'
			// SpliceCount.
			if (metaVertical.Assembly == null)
			{
				throw new NullReferenceException("metaVertical.Assembly is unexpectedly null.");
			}
			foreach (var ap in metaVertical.Assembly.AssemblyParts.Where(ap => ap.Member == MemberType.B))
			{
				var found = jobParts.TryGetValue(ap.PartNumber, out var partInfo);
				if (!found)
				{
					_errorList.AddElevationError(elevationMetadata.ElevationId, "E005", ErrorSeverity.Error,
						ap.PartNumber,
						metaVertical.Assembly.Name ?? "");
					continue;
				}

				// Counted parts use the number of back-member runs when unspaced and the
				// fragments' heights when spaced.
				if (partInfo!.Handling == PartHandling.Count)
				{
					GenerateCountedPartsForVertical(metaVertical.BackMemberRuns.Count,
						metaVertical.BackMemberFragments,
						miscParts,
						ap,
						partInfo);
				}
				else if (partInfo.Handling == PartHandling.Optimize)
				{
					var baseLabel = string.Format(VERTICAL_LABEL_FORMAT, verticalIndex);
					var fragments = metaVertical.BackMemberFragments;
					GenerateOptimizedPartsForVertical(baseLabel,
						fragments!,
						metaVertical.BackMemberRuns,
						cuts,
						verticalIndex,
						ap,
						partInfo,
						elevationMetadata.ElevationId);
				}
				else if (partInfo.Handling == PartHandling.Measure)
				{
					GenerateMeasuredPartsForVertical(metaVertical.BackMemberRuns.Count,
						metaVertical.BackMemberFragments!,
						miscParts,
						ap,
						partInfo);
				}
			}

			// This runs after the part loop even when every part was missing, so splices are still
			// listed for the vertical.
			GenerateSpliceParts(elevationMetadata,
				jobParts,
				miscParts,
				metaVertical.Assembly.SpliceParts,
				metaVertical.BackMemberFragments.SpliceCount,
				metaVertical.Assembly.Name);
		}

		/// <summary>
		/// Turns an assembly's splice parts into items scaled by the splice count. Count parts
		/// become counted items of Quantity × spliceCount, e.g. 3 × 2 = 6. Any other handling needs
		/// a positive ExactLength and becomes a lineal item of that length with quantity
		/// spliceCount; without one, E034 is recorded and the part is skipped.
		/// </summary>
		private void GenerateSpliceParts(ElevationMetadata elevationMetadata, Dictionary<string, Part> jobParts, List<MiscPartListItem> miscParts, IReadOnlyList<AssemblyPart> spliceParts, int spliceCount, string assemblyName)
		{
			// No splices means nothing to add, so the parts are not even looked up and no errors
			// are recorded.
			if (spliceCount == 0)
			{
				return;
			}

			foreach (var ap in spliceParts)
			{
				var found = jobParts.TryGetValue(ap.PartNumber, out var partInfo);
				if (!found)
				{
					_errorList.AddElevationError(elevationMetadata.ElevationId, "E005", ErrorSeverity.Error,
						ap.PartNumber,
						$"{assemblyName}.SpliceParts"
					);
					continue;
				}

				if(partInfo.Handling != PartHandling.Count && (ap.ExactLength == null || ap.ExactLength <= 0))
				{
					_errorList.AddElevationError(elevationMetadata.ElevationId, "E034", ErrorSeverity.Error,
						ap.PartNumber,
						$"{assemblyName}.SpliceParts"
					);
					continue;
				}

				if (partInfo.Handling == PartHandling.Count)
				{
					miscParts.Add(CreateCountedMiscPart(
						ap.PartNumber, ap.Quantity * spliceCount));
				}
				else if(ap.ExactLength > 0)
				{
					miscParts.Add(
						CreateLinealMiscPart(
						ap.PartNumber, ap.ExactLength ?? 0, spliceCount));
				}
			}
		}

		/// <summary>
		/// Follows the same dispatch as the back member but for P members: lengths come from
		/// PressurePlateFragments, while the run count still comes from BackMemberRuns. The framing
		/// system flag is checked by the caller, not here.
		/// </summary>
		private void GenerateVerticalPressurePlateParts(ElevationMetadata elevationMetadata,
			MetaVertical metaVertical,
			Dictionary<string, Part> jobParts,
			List<CutListItem> cuts,
			List<MiscPartListItem> miscParts,
			int verticalIndex)
		{
			if (metaVertical.Assembly == null)
			{
				throw new NullReferenceException("metaVertical.Assembly is unexpectedly null.");
			}
			// Pressure plate fragments are dereferenced without a null check, so a vertical
			// reaching this point needs them.
			foreach (var ap in metaVertical.Assembly.AssemblyParts.Where(ap => ap.Member == MemberType.P))
			{
				var found = jobParts.TryGetValue(ap.PartNumber, out var partInfo);
				if (!found)
				{
					_errorList.AddElevationError(elevationMetadata.ElevationId, "E005", ErrorSeverity.Error,
						ap.PartNumber,
						metaVertical.Assembly.Name ?? "");
					continue;
				}

				if (partInfo!.Handling == PartHandling.Count)
				{
					GenerateCountedPartsForVertical(metaVertical.BackMemberRuns.Count,
						metaVertical.PressurePlateFragments!,
						miscParts,
						ap,
						partInfo);
				}
				else if (partInfo.Handling == PartHandling.Optimize)
				{
					var baseLabel = string.Format(VERTICAL_LABEL_FORMAT, verticalIndex);
					var fragment = metaVertical.PressurePlateFragments!;
					GenerateOptimizedPartsForVertical(baseLabel,
						fragment,
						metaVertical.BackMemberRuns,
						cuts,
						verticalIndex,
						ap,
						partInfo,
						elevationMetadata.ElevationId);
				}
				else if (partInfo.Handling == PartHandling.Measure)
				{
					GenerateMeasuredPartsForVertical(metaVertical.BackMemberRuns.Count,
						metaVertical.PressurePlateFragments!,
						miscParts,
						ap,
						partInfo);
				}
			}
		}

		/// <summary>
		/// Follows the same dispatch for FC members, taking lengths from FaceCoverFragments and the
		/// run count from BackMemberRuns; a missing part is reported with its DisplayPartNumber.
		/// </summary>
		private void GenerateVerticalFaceCoverParts(ElevationMetadata elevationMetadata,
			MetaVertical metaVertical,
			Dictionary<string, Part> jobParts,
			List<CutListItem> cuts,
			List<MiscPartListItem> miscParts,
			int verticalIndex)
		{
			if (metaVertical.Assembly == null)
			{
				throw new NullReferenceException("metaVertical.Assembly is unexpectedly null.");
			}
			foreach (var ap in metaVertical.Assembly.AssemblyParts.Where(x => x.Member == MemberType.FC))
			{
				var found = jobParts.TryGetValue(ap.PartNumber, out var partInfo);
				if (!found)
				{
					_errorList.AddElevationError(elevationMetadata.ElevationId, "E005", ErrorSeverity.Error,
						ap.DisplayPartNumber,
						metaVertical.Assembly.Name ?? "");
					continue;
				}

				if (partInfo!.Handling == PartHandling.Count)
				{
					GenerateCountedPartsForVertical(metaVertical.BackMemberRuns.Count,
						metaVertical.FaceCoverFragments!,
						miscParts,
						ap,
						partInfo);
				}
				else if (partInfo.Handling == PartHandling.Optimize)
				{
					var baseLabel = string.Format(VERTICAL_LABEL_FORMAT, verticalIndex);
					var fragment = metaVertical.FaceCoverFragments!;
					GenerateOptimizedPartsForVertical(baseLabel,
						fragment,
						metaVertical.BackMemberRuns,
						cuts,
						verticalIndex,
						ap,
						partInfo,
						elevationMetadata.ElevationId);
				}
				else if (partInfo.Handling == PartHandling.Measure)
				{
					GenerateMeasuredPartsForVertical(metaVertical.BackMemberRuns.Count,
						metaVertical.FaceCoverFragments!,
						miscParts,
						ap,
						partInfo);
				}
			}
		}
		/// <summary>
		/// Spaced parts are counted per fragment over its height, from its lowest bottom point to
		/// its highest top point, and fragments missing either list are skipped. A fragment from 10
		/// to 58 with edge distance 2 and spacing 12 gives ceil(44 / 12 + 1) = 5, times the part
		/// Quantity.
		/// </summary>
		private void GenerateCountedPartsForVertical(int numberOfRuns,
			IEnumerable<MetaVerticalFragment> fragments,
			List<MiscPartListItem> miscParts,
			AssemblyPart assemblyPart,
			Part part)
		{
			if (assemblyPart.SpacingPartEveryDistance > 0)
			{
				foreach (var fragment in fragments)
				{
					if (fragment.BottomPoints.Count() == 0 ||
						fragment.TopPoints.Count() == 0)
						continue;

					var bottomY = fragment.BottomPoints.Min(p => p.Y);
					var topY = fragment.TopPoints.Max(p => p.Y);

					var miscPartListItem = new MiscPartListItem
					{
						PartNumber = part.PartNumber,
						Quantity = GetQuantityForSpacedPart(assemblyPart, topY - bottomY)
													* assemblyPart.Quantity
					};
					miscParts.Add(miscPartListItem);
				}
			}
			else
			{
				// Unspaced parts take Quantity once per run: 2 per run over 3 runs gives 6.
				var miscPartListItem = new MiscPartListItem()
				{
					PartNumber = part.PartNumber,
					Quantity = assemblyPart.Quantity * numberOfRuns
				};
				miscParts.Add(miscPartListItem);
			}
		}

		/// <summary>
		/// Produces cuts for one optimized vertical part in three ways. An exact length with
		/// spacing gives one cut whose quantity totals the spaced counts of all fragments. An exact
		/// length without spacing gives one cut per mullion run. Otherwise each fragment becomes a
		/// cut of its own height.
		/// </summary>
		private void GenerateOptimizedPartsForVertical(
				string baseLabel,
				IList<MetaVerticalFragment> fragments,
				IList<MullionRun> mullionRuns,
				List<CutListItem> cuts,
				int verticalIndex,
				AssemblyPart ap,
				Part part,
				string elevationId)
		{
			if (ap.ExactLength != null)
			{
				if (ap.SpacingPartEveryDistance > 0)
				{
					int qty = 0;
					// Unlike the branch below, fragments are not skipped here, so each one needs
					// bottom and top points: Min and Max throw InvalidOperationException on an
					// empty sequence.
					foreach (var fragment in fragments)
					{
						var bottomY = fragment.BottomPoints.Min(p => p.Y);
						// The spaced count for each fragment uses its height rounded to a
						// sixteenth. The counts are summed into one cut item for the whole vertical.
						var topY = MathEx.RoundToPrecision(fragment.TopPoints.Max(p => p.Y) - bottomY, PRECISION_SIXTEENTH);
						qty += GetQuantityForSpacedPart(ap, topY);
					}

					var cutListItem = CreateCutListItem(ap,
						part.PartNumber,
						ap.ExactLength.Value,
						baseLabel,
						elevationId);
					cutListItem.Quantity = qty * ap.Quantity;
					cuts.Add(cutListItem);
				}
				else
				{
					// One cut of the exact length per mullion run, indexed from 0: "v3_0", "v3_1".
					for (var i = 0; i < mullionRuns.Count; i++)
					{
						var label = baseLabel + string.Format(EXACT_CUT_INDEX_FORMAT, i);
						var cutListItem = CreateCutListItem(ap,
							part.PartNumber,
							ap.ExactLength.Value,
							label,
							elevationId);
						cuts.Add(cutListItem);
					}
				}
			}
			else
			{
				// Each fragment with points becomes a cut of its height plus the adjustment,
				// numbered from 1 among the kept fragments, so a skipped fragment leaves no gap:
				// "v3#1", "v3#2".
				var fragmentIndex = 1;
				foreach (var fragment in fragments)
				{
					if (fragment.BottomPoints.Count() == 0 ||
						fragment.TopPoints.Count() == 0)
						continue;

					var bottomY = fragment.BottomPoints.Min(p => p.Y);
					var topY = fragment.TopPoints.Max(p => p.Y) - bottomY;
					var length = topY + ap.LengthAdjustment.GetValueOrDefault();
					var label = baseLabel + string.Format(FRAGMENT_FORMAT, fragmentIndex);
					var cutListItem = CreateCutListItem(ap,
						part.PartNumber,
						length,
						label,
						elevationId);
					cuts.Add(cutListItem);
					fragmentIndex++;
				}
			}
		}

		/// <summary>
		/// Adds a measured vertical part to the misc list, mostly as counted items whose quantity
		/// carries a length. An exact length with spacing gives ExactLength × spaced count ×
		/// Quantity per fragment. An exact length without spacing gives ExactLength × runs ×
		/// Quantity, e.g. 4 × 3 × 2 = 24. Otherwise each fragment becomes a lineal item of its
		/// height plus adjustment with the part Quantity.
		/// </summary>
		private void GenerateMeasuredPartsForVertical(
			int backMemberRunsCount,
			IList<MetaVerticalFragment> fragments,
			List<MiscPartListItem> miscParts,
			AssemblyPart ap,
			Part part)
		{
			if (ap.ExactLength != null)
			{
				if (ap.SpacingPartEveryDistance > 0)
				{
					foreach (var fragment in fragments)
					{
						var bottomY = fragment.BottomPoints.Min(p => p.Y);
						var topY = fragment.TopPoints.Max(p => p.Y) - bottomY;
						var qty = GetQuantityForSpacedPart(ap, topY) * ap.Quantity;
						miscParts.Add(CreateCountedMiscPart(
							part.PartNumber, ap.ExactLength.Value * qty
						));
					}
				}
				else
				{
					miscParts.Add(CreateCountedMiscPart(
						part.PartNumber, ap.ExactLength.Value * backMemberRunsCount * ap.Quantity
					));
				}
			}
			else
			{
				foreach (var fragment in fragments)
				{
					var bottomY = fragment.BottomPoints.Min(p => p.Y);
					var topY = fragment.TopPoints.Max(p => p.Y) - bottomY;
					miscParts.Add(CreateLinealMiscPart(
						part.PartNumber,
						topY + ap.LengthAdjustment.GetValueOrDefault(),
						ap.Quantity));
				}
			}
		}

		/// <summary>
		/// Generates the back-member parts of one horizontal run. Count parts are counted over the
		/// horizontal's full Length, and Optimize parts become cuts per back-member fragment. Other
		/// handlings become lineal items per fragment, measured by
		/// GetFarthestHorizontalPointsLength.
		/// </summary>
		private void GenerateBackMemberPartsForHorizontalRun(ElevationMetadata elevationMetadata,
			MetaHorizontal metaHorizontal,
			Dictionary<string, Part> jobParts,
			List<CutListItem> cuts,
			List<MiscPartListItem> miscParts,
			string label)
		{
			var member = metaHorizontal.Assembly;

			var backMemberParts = member.AssemblyParts.Where(ap => ap.Member == MemberType.B);
			foreach (var ap in backMemberParts)
			{
				if (ap == null) continue;
				var found = jobParts.TryGetValue(ap.PartNumber, out var partInfo);
				if (!found)
				{
					_errorList.AddElevationError(elevationMetadata.ElevationId, "E005", ErrorSeverity.Error,
						ap.PartNumber,
						member.Name ?? "");
					continue;
				}

				if (partInfo!.Handling == PartHandling.Count)
				{
					CalculateQuantityForCountTypeAndCreatePart(metaHorizontal.Length, miscParts, ap, partInfo);
				}
				else
				{
					// This adjusted length is overwritten per fragment in the lineal branch and
					// not passed to the Optimize branch, which measures each fragment itself.
					var length = metaHorizontal.Length + ap.LengthAdjustment.GetValueOrDefault();

					if (partInfo.Handling == PartHandling.Optimize)
					{
						CreateCutsForHorizontalBackMembers(elevationMetadata, metaHorizontal, cuts, label, ap, partInfo);
					}
					else
					{
						// Each back-member fragment gives its own item, so a run of two fragments
						// gives two lineal items.
						foreach (var fragment in metaHorizontal.BackMemberFragments)
						{
							length = GetFarthestHorizontalPointsLength(member.Profile, fragment);
							if (ap.ExactLength != null)
							{
								if (ap.SpacingPartEveryDistance > 0)
								{
									double exactLength = ap.ExactLength.Value;
									var spacedQuantity = GetQuantityForSpacedPart(ap, ap.ExactLength.Value) * ap.Quantity;
									var miscPartListItem = CreateLinealMiscPart(partInfo.PartNumber, exactLength, spacedQuantity);
									miscParts.Add(miscPartListItem);
								}
								else
								{
									var miscPartListItem = CreateLinealMiscPart(partInfo.PartNumber, ap.ExactLength.Value * ap.Quantity);
									miscParts.Add(miscPartListItem);
								}
							}
							else
							{
								// Without an exact length, the fragment span times Quantity
								// becomes the item length with quantity 1: a span of 120 with
								// Quantity 2 gives one item of 240.
								var m = CreateLinealMiscPart(partInfo.PartNumber, length * ap.Quantity);
								miscParts.Add(m);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Counts positions spaced at most SpacingPartEveryDistance apart between two end margins,
		/// counting both ends: length 48, EdgeMinDistance 2 and spacing 12 give ceil(44 / 12 + 1) =
		/// 5. Every caller in this class checks that the spacing is positive first. Short lengths
		/// can give zero or less: length 0, margin 10 and spacing 4 give ceil(-5 + 1) = -4.
		/// </summary>
		private int GetQuantityForSpacedPart(AssemblyPart ap, double length)
		{
			return (int)(Math.Ceiling(((length - 2 * ap.EdgeMinDistance) / ap.SpacingPartEveryDistance) + 1));
		}

		/// <summary>
		/// Makes the Optimize cuts for each back-member fragment of a horizontal. Exact-length
		/// parts are cut at the exact length, with the spaced count as the quantity when spaced;
		/// the others are cut at the fragment span plus the length adjustment.
		/// </summary>
		private void CreateCutsForHorizontalBackMembers(ElevationMetadata elevationMetadata, MetaHorizontal metaHorizontal, List<CutListItem> cuts, string label, AssemblyPart ap, Part partInfo)
		{
			for (var i = 0; i < metaHorizontal.BackMemberFragments.Count; i++)
			{
				var backMemberFragment = metaHorizontal.BackMemberFragments[i];
				var length = GetFarthestHorizontalPointsLength(metaHorizontal.Assembly.Profile, backMemberFragment);
				length += ap.LengthAdjustment.GetValueOrDefault();

				var finalLabel = label;
				// Fragment numbers are added only when the run has more than one fragment:
				// "h-r2.p5" alone, or "h-r2.p5#1" and "h-r2.p5#2".
				if (metaHorizontal.BackMemberFragments.Count > 1)
				{
					finalLabel += string.Format(FRAGMENT_FORMAT, i + 1);
				}
				if (ap.ExactLength != null)
				{
					if (ap.SpacingPartEveryDistance > 0)
					{
						int linearQuantity = GetQuantityForSpacedPart(ap, length);
						var cutListItem = CreateCutListItem(ap,
							partInfo.PartNumber,
							ap.ExactLength.Value,
							finalLabel,
							elevationMetadata.ElevationId
							);
						cutListItem.Quantity = linearQuantity * ap.Quantity;
						cuts.Add(cutListItem);
					}
					else
					{
						var cutListItem = CreateCutListItem(ap,
							partInfo.PartNumber,
							ap.ExactLength.Value,
							finalLabel,
							elevationMetadata.ElevationId
							);
						cuts.Add(cutListItem);
					}
				}
				else
				{
					var cutListItem = CreateCutListItem(ap,
						partInfo.PartNumber,
						length,
						finalLabel,
						elevationMetadata.ElevationId
						);
					cuts.Add(cutListItem);
				}
			}
		}

		/// <summary>
		/// Measures the longest span of a horizontal fragment, returning 0 for a null fragment or
		/// fewer than two points on either side. The first point of each side is taken as outer and
		/// the last as inner. Each edge is pushed by assemblyProfile along its perpendicular, and
		/// the largest corner-to-corner distance of the two resulting quadrilaterals is returned,
		/// rounded at sixteenth precision.
		/// </summary>
		public static double GetFarthestHorizontalPointsLength(double assemblyProfile,
			MetaHorizontalFragment fragment)
		{
			if (fragment == null ||
				fragment.LeftPoints.Count < 2 ||
				fragment.RightPoints.Count < 2)
			{
				return 0;
			}

			// Only the first and last point of each side are used; points in between do not affect
			// the result.
			var leftOuter = fragment.LeftPoints.First();
			var leftInner = fragment.LeftPoints.Last();

			var rightOuter = fragment.RightPoints.First();
			var rightInner = fragment.RightPoints.Last();

			// OUTER
			var outerVector = new Vector3D(leftInner, rightInner);
			// The offset direction is the vector's angle turned a quarter turn counterclockwise:
			// from leftInner (0,2) to rightInner (100,2) it is (0,1), so with a profile of 2 the
			// offset points are (0,4) and (100,4).
			var outerAngle = outerVector.Angle + (Math.PI / 2.0);
			var outerOffsetVector = new Vector3D(Math.Cos(outerAngle), Math.Sin(outerAngle));
			outerOffsetVector.Length = assemblyProfile;

			Transformation outerOffsetter = new Transformation();
			outerOffsetter.Translation(outerOffsetVector);

			var outerOffPoint1 = (Point3D)leftInner.Clone();
			outerOffPoint1.TransformBy(outerOffsetter);
			var outerOffPoint2 = (Point3D)rightInner.Clone();
			outerOffPoint2.TransformBy(outerOffsetter);

			// INNER
			var innerVector = new Vector3D(rightOuter, leftOuter);
			// The inner vector runs right to left, so its quarter turn points the other way: from
			// (100,0) to (0,0) it gives (0,-1), moving leftOuter and rightOuter to (0,-2) and
			// (100,-2).
			var innerAngle = innerVector.Angle + (Math.PI / 2.0);
			var innerOffsetVector = new Vector3D(Math.Cos(innerAngle), Math.Sin(innerAngle));
			innerOffsetVector.Length = assemblyProfile;

			Transformation innerOffsetter = new Transformation();
			innerOffsetter.Translation(innerOffsetVector);

			var innerOffPoint1 = (Point3D)leftOuter.Clone();
			innerOffPoint1.TransformBy(innerOffsetter);
			var innerOffPoint2 = (Point3D)rightOuter.Clone();
			innerOffPoint2.TransformBy(innerOffsetter);

			// Each list pairs one side's edge with the other side's edge after the offset, forming
			// a quadrilateral whose diagonals reach past a plain end-to-end span.
			var quad1 = new List<Point3D> { leftOuter, rightOuter, outerOffPoint1, outerOffPoint2 };
			var quad2 = new List<Point3D> { leftInner, rightInner, innerOffPoint1, innerOffPoint2 };

			// The largest pairwise distance across both quads wins: in the example both quads are
			// 100 by 4, so the result is sqrt(100² + 4²) ≈ 100.08 before rounding.
			var max = 0.0;

			foreach (var p1 in quad1)
			{
				foreach (var p2 in quad1)
				{
					var distance = new Vector3D(p1, p2).Length;
					if (distance > max)
					{
						max = distance;
					}
				}
			}

			foreach (var p1 in quad2)
			{
				foreach (var p2 in quad2)
				{
					var distance = new Vector3D(p1, p2).Length;
					if (distance > max)
					{
						max = distance;
					}
				}
			}

			// The span is rounded to a sixteenth.
			return MathEx.RoundToPrecision(max, PRECISION_SIXTEENTH);
		}

		/// <summary>
		/// Unspaced parts get Quantity; spaced ones get the spaced count times Quantity.
		/// </summary>
		private void CalculateQuantityForCountTypeAndCreatePart(double length, List<MiscPartListItem> miscParts, AssemblyPart assemblyPart, Part partInfo)
		{
			var quantity = 0;
			if (assemblyPart.SpacingPartEveryDistance <= 0)
			{
				quantity = assemblyPart.Quantity;
			}
			else
			{
				quantity = GetQuantityForSpacedPart(assemblyPart, length) * assemblyPart.Quantity;
			}

			// A result of zero or less adds no item, e.g. the -4 that a zero length with wide
			// margins gives.
			if (quantity > 0)
			{
				var partListItem = CreateCountedMiscPart(partInfo.PartNumber, quantity);
				miscParts.Add(partListItem);
			}
		}

		/// <summary>
		/// Generates the stop parts of one lite's four sides, labelled from the lite's
		/// LocationLabel with "-B", "-T", "-L" or "-R". The bottom and top stops are measured as
		/// horizontal fragments, and the sides by the height between their first top and bottom
		/// points.
		/// </summary>
		private void GenerateStopParts(MetaLite lite, Dictionary<string, Part> jobParts,
			List<CutListItem> cuts, List<MiscPartListItem> miscParts,
			string elevationId,
			string label = "")
		{
			var stops = lite.Stops;
			if (stops.BottomStop != null && stops.BottomStopPoints != null)
			{
				var length = GetFarthestHorizontalPointsLength(stops.BottomStop.Profile, stops.BottomStopPoints);
				var assembly = stops.BottomStop;
				label = lite.LocationLabel + "-B";
				GeneratePartsForAssemblyCut(jobParts, cuts, miscParts, label, length, assembly, elevationId);
			}

			// Top stops can come in several fragments, each a separate item; they are numbered
			// only when there is more than one: "-T" alone, or "-T-1" and "-T-2".
			if (stops.HasTop && stops.TopStopFragments.Count > 0)
			{
				for (var i = 0; i < stops.TopStopFragments.Count; i++)
				{
					var fragment = stops.TopStopFragments[i];
					var length = GetFarthestHorizontalPointsLength(stops.TopStop.Profile, fragment);
					var assembly = stops.TopStop;
					label = lite.LocationLabel + "-T";
					if (stops.TopStopFragments.Count > 1)
					{
						label += $"-{i + 1}";
					}
					GeneratePartsForAssemblyCut(jobParts, cuts, miscParts, label, length, assembly, elevationId);
				}
			}

			if (stops.HasLeft && stops.LeftStopPoints != null)
			{
				// The side stop length is the first top point's Y minus the first bottom point's
				// Y, so both lists need at least one point.
				var length = stops.LeftStopPoints.TopPoints[0].Y - stops.LeftStopPoints.BottomPoints[0].Y;
				var assembly = stops.LeftStop;
				label = lite.LocationLabel + "-L";
				GeneratePartsForAssemblyCut(jobParts, cuts, miscParts, label, length, assembly, elevationId);
			}

			if (stops.HasRight && stops.RightStopPoints != null)
			{
				var length = stops.RightStopPoints.TopPoints[0].Y - stops.RightStopPoints.BottomPoints[0].Y;
				var assembly = stops.RightStop;
				label = lite.LocationLabel + "-R";
				GeneratePartsForAssemblyCut(jobParts, cuts, miscParts, label, length, assembly, elevationId);
			}
		}

		/// <summary>
		/// Uses every part of the assembly, whatever its member, at the one cut length; a part
		/// missing from jobParts is reported under the assembly name and skipped.
		/// </summary>
		private void GeneratePartsForAssemblyCut(Dictionary<string, Part> jobParts, List<CutListItem> cuts, List<MiscPartListItem> miscParts, string label, double cutLength, AssemblyBaseWithProfile assembly, string elevationId)
		{
			var componentName = assembly.Name;
			foreach (var ap in assembly.AssemblyParts)
			{
				var found = jobParts.TryGetValue(ap.PartNumber, out var part);
				if (!found)
				{
					_errorList.AddElevationError(elevationId, "E005", ErrorSeverity.Error,
						ap.PartNumber,
						componentName);
					continue;
				}

				CreateCutListItemOrPart(cuts, miscParts, label, ap, part, cutLength, elevationId);
			}
		}

		private void GenerateAdapterParts(MetaGlazing adapter, Dictionary<string, Part> jobParts, List<CutListItem> cuts, List<MiscPartListItem> miscParts)
		{
		}

		/// <summary>
		/// The length includes the part's own adjustment. Optimize parts become cuts; Count parts
		/// are counted over the adjusted length.
		/// </summary>
		private void CreateCutListItemOrPart(List<CutListItem> cuts, List<MiscPartListItem> miscParts, string label, AssemblyPart assemblyPart, Part partInfo, double lengthUnadjusted, string elevationId)
		{
			var length = lengthUnadjusted + assemblyPart.LengthAdjustment.GetValueOrDefault();
			// Any handling other than Optimize and Count becomes a counted item whose quantity is
			// adjusted length × Quantity, e.g. 84 × 2 = 168, with no Length set.
			if (partInfo.Handling != PartHandling.Optimize)
			{
				if (partInfo.Handling == PartHandling.Count)
				{
					CalculateQuantityForCountTypeAndCreatePart(length, miscParts, assemblyPart, partInfo);
				}
				else
				{
					miscParts.Add(CreateCountedMiscPart(partInfo.PartNumber, length * assemblyPart.Quantity));
				}
			}
			else
			{
				var cutListItem = CreateCutListItem(assemblyPart, partInfo.PartNumber, length, label, elevationId);
				cutListItem.Label = label;
				cuts.Add(cutListItem);
			}
		}

		/// <summary>
		/// Generates an entrance's frame, stop, threshold, accessory and leaf parts. A non-subframe
		/// entrance gets fillers beside its jambs; a subframe gets its own header and jamb cuts
		/// instead. Stops, threshold and PerEntrance accessories follow in both cases, and door
		/// leaf parts only when DoorLeaf1 is set. Labels end in ".p" plus the entrance's start
		/// panel.
		/// </summary>
		private void GenerateEntranceParts(ElevationMetadata elevationMetadata,
			MetaEntrance panelEntrance,
			Dictionary<string, Part> jobParts,
			List<CutListItem> cuts,
			List<MiscPartListItem> miscParts,
			string elevationId)
		{
			var doorFrame = panelEntrance.DoorFrame;

			if (!panelEntrance.IsSubframe)
			{
				CutFillersForDoorJambs(elevationMetadata, panelEntrance, jobParts, cuts, miscParts, elevationId);
			}
			else
			{
				var headerAssembly = doorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.DoorHeader);
				// With no header assembly the door frame's DefaultProfile stands in, so the jambs
				// still get a profile added to their height.
				var headerAssemblytrackProfile = headerAssembly?.Profile ?? doorFrame.DefaultProfile;

				if (headerAssembly != null)
				{
					AddCutsOrMiscPartsForRun(jobParts,
						cuts,
						miscParts,
						elevationId,
						doorFrame.Width,
						headerAssembly.AssemblyParts,
						"Door Header",
						$"dr-hd.p{panelEntrance.Command.StartPanel}");
				}

				var rightJambAssembly = doorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.RightDoorJamb);
				if (rightJambAssembly != null)
				{
					// Jambs run the door height plus the header profile, e.g. 84 + 2 = 86, while
					// the header and the top stop take the frame width.
					AddCutsOrMiscPartsForRun(jobParts,
						cuts,
						miscParts,
						elevationId,
						doorFrame.Height + headerAssemblytrackProfile,
						rightJambAssembly.AssemblyParts,
						"Right Door Jamb",
						$"dr-rj.p{panelEntrance.Command.StartPanel}");
				}

				var leftJambAssembly = doorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.LeftDoorJamb);
				if (leftJambAssembly != null)
				{
					AddCutsOrMiscPartsForRun(jobParts,
						cuts,
						miscParts,
						elevationId,
						doorFrame.Height + headerAssemblytrackProfile,
						leftJambAssembly.AssemblyParts,
						"Left Door Jamb",
						$"dr-lj.p{panelEntrance.Command.StartPanel}");
				}
			}

			// Side stops take the plain door height, without the header profile.
			var leftStopAssembly = doorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.LeftJambDoorStop);
			if (leftStopAssembly != null)
			{
				AddCutsOrMiscPartsForRun(jobParts,
					cuts,
					miscParts,
					elevationId,
					doorFrame.Height,
					leftStopAssembly.AssemblyParts,
					"Left Door Stop",
					$"dr-ls.p{panelEntrance.Command.StartPanel}");
			}

			var rightStopAssembly = doorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.RightJambDoorStop);
			if (rightStopAssembly != null)
			{
				AddCutsOrMiscPartsForRun(jobParts,
					cuts,
					miscParts,
					elevationId,
					doorFrame.Height,
					rightStopAssembly.AssemblyParts,
					"Right Door Stop",
					$"dr-rs.p{panelEntrance.Command.StartPanel}");
			}

			var topStopAssembly = doorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.HeaderDoorStop);
			if (topStopAssembly != null)
			{
				AddCutsOrMiscPartsForRun(jobParts,
					cuts,
					miscParts,
					elevationId,
					doorFrame.Width,
					topStopAssembly.AssemblyParts,
					"Top Door Stop",
					$"dr-ts.p{panelEntrance.Command.StartPanel}");
			}

			var thresholdAssembly = doorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.Threshold);
			if (thresholdAssembly != null)
			{
				AddCutsOrMiscPartsForRun(jobParts,
					cuts,
					miscParts,
					elevationId,
					doorFrame.Width,
					thresholdAssembly.AssemblyParts,
					"Threshold",
					$"dr-thr.p{panelEntrance.Command.StartPanel}");
			}

			// Only the door frame's PerEntrance accessory lists apply here; each part is added
			// with its listed quantity.
			foreach (var accessoryList in panelEntrance.DoorFrame.AccessoryLists)
			{
				if (accessoryList.Type == AccessoryType.PerEntrance)
				{
					foreach (var accPart in accessoryList.AccessoryParts)
					{
						miscParts.Add(CreateCountedMiscPart(accPart.PartNumber, accPart.Quantity));
					}
				}
			}

			if (panelEntrance.DoorLeaf1 != null)
			{
				// Leaf numbers enter labels only when some region belongs to a leaf numbered above
				// 1, giving "dr2-…" instead of "dr-…".
				var anyLeavesApartFromLeaf1 = panelEntrance.MetaDoorLeaf.RegionWrappers.Any(r => r.LeafIndex > 1);
				foreach (var doorRegionsWrapper in panelEntrance.MetaDoorLeaf.RegionWrappers)
				{
					var length = 0.0;
					var across = "";
					// Top-edge assembly types and the leaf's rails take the region width, and
					// bottom or side types and the leaf's stiles take the height. D0 takes the
					// larger of the two, as does a glass stop strip. Any other type stops generation.
					switch (doorRegionsWrapper.Assembly.Type)
					{
						case AssemblyType.D1_Links_Oben:
						case AssemblyType.D2_Rechts_Oben:
						case AssemblyType.D6_Oben:
						case AssemblyType.TopRail:
						case AssemblyType.BottomRail:
						case AssemblyType.MidRail:
							length = doorRegionsWrapper.Region.GetMaxX() - doorRegionsWrapper.Region.GetMinX();
							break;
						case AssemblyType.D3_Rechts_Unten:
						case AssemblyType.D4_Links_Unten:
						case AssemblyType.D5_Unten:
						case AssemblyType.HingeStile:
						case AssemblyType.LockStile:
						case AssemblyType.MeetingStile:
							length = doorRegionsWrapper.Region.GetMaxY() - doorRegionsWrapper.Region.GetMinY();
							break;
						case AssemblyType.D0_Links_und_unten:
						case AssemblyType.GlassStop:
							length = Math.Max(doorRegionsWrapper.Region.GetMaxX() - doorRegionsWrapper.Region.GetMinX(),
								doorRegionsWrapper.Region.GetMaxY() - doorRegionsWrapper.Region.GetMinY());
							// The top and bottom pieces fit between the side pieces: their own label
							// keeps them from merging into the sides' length.
							if (length > doorRegionsWrapper.Region.GetMaxY() - doorRegionsWrapper.Region.GetMinY())
								across = "-h";
							break;
						default:
							throw new InvalidOperationException(
								$"Door Leaf Component Assembly Type Not Handled. \"{doorRegionsWrapper.Assembly.Type}\"");
					}


					var assembly = doorRegionsWrapper.Assembly;
					foreach (var ap in assembly.AssemblyParts)
					{
						var label = "dr";
						if (anyLeavesApartFromLeaf1)
						{
							label += $"{doorRegionsWrapper.LeafIndex}";
						}
						// With leaf numbers in use, region LeafIndex 2, a part of AssemblyType
						// TopRail, no "-h" and start panel 3, the label is "dr2-" plus the part
						// number, "-TopRail.p3".
						label += $"-{ap.PartNumber}-{ap.AssemblyType}{across}.p{panelEntrance.Command.StartPanel}";

						// Every leaf part must be in jobParts; the indexer throws
						// KeyNotFoundException rather than reporting to the error list.
						var partInfo = jobParts[ap.PartNumber];

						CreateCutForDoorLeaves(partInfo, ap, length, label, cuts, miscParts, elevationId);
					}
				}

				foreach (var accessoryList in panelEntrance.DoorLeaf1.AccessoryLists)
				{
					// Each list's parts are multiplied by the count that
					// GetAccessoryComponentCount returns for the list's type.
					var qty = panelEntrance.MetaDoorLeaf.GetAccessoryComponentCount(accessoryList.Type);
					foreach (var accPart in accessoryList.AccessoryParts)
					{
						miscParts.Add(CreateCountedMiscPart(
							accPart.PartNumber,
							qty * accPart.Quantity
						));
					}
				}

				foreach (var linealComp in panelEntrance.DoorLeaf1.LinealComponents)
				{
					// Each lineal component has one length from the leaf metadata, and every part
					// of it is added as one lineal item with its own length adjustment.
					var durLength = panelEntrance.MetaDoorLeaf.GetLinealComponentLength(linealComp.Type);
					foreach (var linealPart in linealComp.Parts)
					{
						miscParts.Add(CreateLinealMiscPart(linealPart.PartNumber,
							durLength + linealPart.LengthAdjustment.GetValueOrDefault()));
					}
				}
			}
		}

		/// <summary>
		/// Cuts fillers beside both jambs of a non-subframe entrance, first on the panel before it
		/// and then on the panel after it. Each side passes its jamb vertical, the side panel if
		/// there is one, and that panel's top height less the head receptor's vertical trim. A
		/// system without a door frame adds nothing.
		/// </summary>
		private void CutFillersForDoorJambs(ElevationMetadata elevationMetadata,
			MetaEntrance panelEntrance,
			Dictionary<string, Part> jobParts,
			List<CutListItem> cuts,
			List<MiscPartListItem> miscParts,
			string elevationId)
		{
			var doorFrame = panelEntrance.System.DoorFrame;
			if (doorFrame == null)
			{
				return;
			}

			var flatFillerAssembly = doorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.DoorWallJambFiller);
			var previousSidePocketFillerAssembly = doorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.LeftDoorJambFiller);
			var nextSidePocketFillerAssembly = doorFrame.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.RightDoorJambFiller);

			var verticalTrim = elevationMetadata.HeadReceptor?.Assembly?.VerticalTrim ?? 0;
			// For an entrance whose PanelNumber and StartPanel are 2 and whose EndPanel is 3, this
			// side uses vertical 1 and Panels[0]; PanelNumber 1 has no previous panel.
			var rightVertIndex = panelEntrance.Command.StartPanel - 1;

			var previousPanel = panelEntrance.PanelNumber == 1
				? null
				: elevationMetadata.Panels[panelEntrance.PanelNumber - 2];

			// The previous panel's height is taken from its last top point, and the next panel's
			// from its first; either falls back to TopY when the region has no top points.
			var previousPanelTopHeight = 0.0;
			if (previousPanel?.Region != null)
			{
				var (tops, _) = previousPanel.Region.GetTopBottomPoints();
				if (tops.Count > 0)
				{
					previousPanelTopHeight = tops.LastOrDefault().Y - verticalTrim;
				}
				else
				{
					previousPanelTopHeight = previousPanel.TopY - verticalTrim;
				}
			}

			CutFillersForDoorJamb(elevationMetadata,
				doorFrame,
				jobParts,
				cuts,
				miscParts,
				elevationId,
				previousSidePocketFillerAssembly,
				flatFillerAssembly,
				rightVertIndex,
				previousPanel,
				previousPanelTopHeight,
				panelEntrance.PanelNumber);

			var leftVertIndex = panelEntrance.Command.EndPanel;

			// The other side uses vertical EndPanel and Panels[EndPanel], the panel right after
			// the entrance; when EndPanel is the last panel there is none.
			var nextPanel = panelEntrance.Command.EndPanel == elevationMetadata.Panels.Count
				? null
				: elevationMetadata.Panels[panelEntrance.Command.EndPanel];

			var nextPanelTopHeight = 0.0;
			if (nextPanel?.Region != null)
			{
				var (tops, _) = nextPanel.Region.GetTopBottomPoints();
				if (tops.Count > 0)
				{
					nextPanelTopHeight = tops.FirstOrDefault().Y - verticalTrim;
				}
				else
				{
					nextPanelTopHeight = nextPanel.TopY - verticalTrim;
				}
			}
			CutFillersForDoorJamb(elevationMetadata,
				doorFrame,
				jobParts,
				cuts,
				miscParts,
				elevationId,
				nextSidePocketFillerAssembly,
				flatFillerAssembly,
				leftVertIndex,
				nextPanel,
				nextPanelTopHeight,
				panelEntrance.PanelNumber);
		}

		/// <summary>
		/// Walks each back-member run of the jamb vertical and cuts fillers for it, numbering
		/// pieces "v{index}-fill/1", "/2" and on across all runs. Without a side panel, each whole
		/// run gets flat filler. With one, a side-panel bulkhead may first take the part below it.
		/// Pocket filler then runs from lengthMin up to the side height or the run top, whichever
		/// is lower, and flat filler tops up above the side height. A missing assembly is reported
		/// as a warning unless the elevation already has that error.
		/// </summary>
		private void CutFillersForDoorJamb(ElevationMetadata elevationMetadata,
			DoorFrame doorFrame,
			Dictionary<string, Part> jobParts,
			List<CutListItem> cuts,
			List<MiscPartListItem> miscParts,
			string elevationId,
			DoorFrameComponent pocketFillerAssembly,
			DoorFrameComponent flatFillerAssembly,
			int doorJambVertIndex,
			MetaPanel? panelToTheSide,
			double maxSideLiteFillerHeight,
			int entrancePanelNumber)
		{
			// Running count of pieces of filler for door frame-that-is-extended-to-the-left-of-the-first-raked-panel
			int extFrameLeftRunCount = 1;

			// When the setting is NoFiller the bulkhead step is skipped and lengthMin stays at the
			// run's start.
			var fba = doorFrame.FillerAlongBulkheadSetting;

			foreach (var horizRangeOfVertical in elevationMetadata.Verticals[doorJambVertIndex].BackMemberRuns)
			{
				if (panelToTheSide == null)
				{
					// A missing flat filler returns from the whole method, so later runs of this
					// vertical get no filler either.
					if (flatFillerAssembly == null)
					{
						if (!_errorList.ElevationAlreadyContainsThisError(elevationId, "E036", null))
						{
							_errorList.AddElevationError(elevationId, "E036", ErrorSeverity.Warning, entrancePanelNumber);
						}
						return;
					}

					// this vertical is beside our current entrance (panel entrance)
					var length = horizRangeOfVertical.Item2 - horizRangeOfVertical.Item1;
					var parts = flatFillerAssembly.AssemblyParts;
					var componentName = flatFillerAssembly.Type.ToString();
					var label = $"v{doorJambVertIndex}-fill/{extFrameLeftRunCount}";
					AddCutsOrMiscPartsForRun(jobParts, cuts, miscParts, elevationId, length, parts, componentName, label);
					extFrameLeftRunCount++;
				}
				else
				{
					// this vertical is beside our current entrance (panel entrance)
					var lengthMin = horizRangeOfVertical.Item1;
					var lengthMax = horizRangeOfVertical.Item2;

					// Only a bulkhead above the run's start, and not approximately equal to it,
					// changes lengthMin.
					if (fba != FillerAlongBulkheadSettings.NoFiller)
					{
						// The side panel has a bulkhead,
						if (panelToTheSide.BulkheadHeight > horizRangeOfVertical.Item1 && !MathEx.AreApproximatelySame(panelToTheSide.BulkheadHeight, horizRangeOfVertical.Item1))
						{
							// We have a range of 'vertical' that sits entirely beneath this horizontal buklhead of another panel (what we're gonna cut filler for)
							if (panelToTheSide.BulkheadHeight > horizRangeOfVertical.Item2)
							{
								//Cut the whole thing.
								if (flatFillerAssembly != null)
								{
									var componentName = flatFillerAssembly.Type.ToString();
									var length = horizRangeOfVertical.Item2 - horizRangeOfVertical.Item1;

									var parts = flatFillerAssembly.AssemblyParts;
									var label = $"v{doorJambVertIndex}-fill/{extFrameLeftRunCount}";
									AddCutsOrMiscPartsForRun(jobParts, cuts, miscParts, elevationId, length, parts, componentName, label);
									extFrameLeftRunCount++;
									continue;
								}

								if (!_errorList.ElevationAlreadyContainsThisError(elevationId, "E036", null))
								{
									_errorList.AddElevationError(elevationId, "E036", ErrorSeverity.Warning, entrancePanelNumber);
								}
							}
							else
							{
								// Otherwise the filler starts above the bulkhead: a bulkhead of 30
								// with a bottom caulk joint of 0.5 gives lengthMin 30.5, plus the
								// sill receptor's vertical trim when the sill is continuous.
								lengthMin = panelToTheSide.BulkheadHeight + panelToTheSide.BottomCaulkJoint;

								if (elevationMetadata.FramingSystem?.HasContinuousSill == true)
								{
									lengthMin += elevationMetadata.SillReceptor?.Assembly?.VerticalTrim ?? 0.0;
								}

								if (fba == FillerAlongBulkheadSettings.FlatFiller)
								{
									if (flatFillerAssembly == null)
									{
										if (!_errorList.ElevationAlreadyContainsThisError(elevationId, "E036", null))
										{
											_errorList.AddElevationError(elevationId, "E036", ErrorSeverity.Warning, entrancePanelNumber);
										}
									}
									else
									{
										//Cut filler along lower length to bulkhead receptor height
										var componentName = flatFillerAssembly.Type.ToString();
										// The flat piece's length is lengthMin itself, e.g. 30.5,
										// not the gap between the run's start and lengthMin.
										var length = lengthMin;
										var parts = flatFillerAssembly.AssemblyParts;
										var label = $"v{doorJambVertIndex}-fill/{extFrameLeftRunCount}";

										AddCutsOrMiscPartsForRun(jobParts, cuts, miscParts, elevationId, length, parts, componentName, label);
										extFrameLeftRunCount++;
									}
								}
							}
						}
						else
						{
							// A bulkhead at or below the run's start, within AreApproximatelySame,
							// leaves the run's start as lengthMin.
							lengthMin = horizRangeOfVertical.Item1;
						}
					}

					// For example, with a run from 0 to 100 and a side height of 80, lengthMax is
					// 80 and the pocket filler is 80 long.
					if (maxSideLiteFillerHeight <= horizRangeOfVertical.Item2)
					{
						//Cut to side lite top
						lengthMax = maxSideLiteFillerHeight;
					}
					else
					{
						lengthMax = horizRangeOfVertical.Item2;
					}

					var fillerLength = lengthMax - lengthMin;
					// This is the last check before placing this filler -> point 5 says:
					// 5. If the side frame pair of fillers DO NOT comply with the rule #4, but overlap the door frame’s upper profile,
					// complete the side fillers up to the top reference surface (no 45° cut).
					if (fillerLength > 0 && !panelToTheSide.IsPartOfEntrance)
					{
						// Side panels that belong to an entrance get no pocket filler; a missing
						// pocket filler assembly records E037 instead.
						if (pocketFillerAssembly == null)
						{
							if (!_errorList.ElevationAlreadyContainsThisError(elevationId, "E037", null))
							{
								_errorList.AddElevationError(elevationId, "E037", ErrorSeverity.Warning, entrancePanelNumber);
							}
						}
						else
						{
							var componentName = pocketFillerAssembly.Type.ToString();
							var label = $"v{doorJambVertIndex}-fill/{extFrameLeftRunCount}";
							AddCutsOrMiscPartsForRun(jobParts, cuts,
								miscParts,
								elevationId,
								fillerLength,
								pocketFillerAssembly.AssemblyParts,
								componentName,
								label);
							extFrameLeftRunCount++;
						}
					}

					// The top-up is skipped only when both the entrance panel and the side panel
					// are raked; an entrance panel not found in Panels counts as not raked.
					if (elevationMetadata.Panels.FirstOrDefault(e => entrancePanelNumber == e.Number)?.IsRaked != true
						|| !panelToTheSide.IsRaked)
					{
						// Flat filler fills from the side height to the run's top only when the
						// side height lies strictly inside the run and the side panel has a height
						// command: 100 - 80 = 20 in the example.
						if (panelToTheSide.PanelHasHeightCommand && maxSideLiteFillerHeight < horizRangeOfVertical.Item2 && maxSideLiteFillerHeight > horizRangeOfVertical.Item1)
						{
							if (flatFillerAssembly == null)
							{
								if (!_errorList.ElevationAlreadyContainsThisError(elevationId, "E032", null))
								{
									_errorList.AddElevationError(elevationId, "E032", ErrorSeverity.Warning, doorFrame.Description, entrancePanelNumber);
								}
							}
							else
							{
								var length = horizRangeOfVertical.Item2 - lengthMax;
								var label = $"v{doorJambVertIndex}-fill/{extFrameLeftRunCount}";
								var componentName = flatFillerAssembly.Type.ToString();
								AddCutsOrMiscPartsForRun(jobParts, cuts, miscParts, elevationId, length, flatFillerAssembly.AssemblyParts, componentName, label);
								extFrameLeftRunCount++;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies one length to every part in the list; parts missing from jobParts are reported
		/// under componentName and skipped.
		/// </summary>
		private void AddCutsOrMiscPartsForRun(Dictionary<string, Part> jobParts, List<CutListItem> cuts, List<MiscPartListItem> miscParts,
			string elevationId, double length, IReadOnlyList<AssemblyPart> assemblyParts, string componentName, string label)
		{
			foreach (var ap in assemblyParts)
			{
				var found = jobParts.TryGetValue(ap.PartNumber, out var part);
				if (!found)
				{
					_errorList.AddElevationError(elevationId, "E005", ErrorSeverity.Error,
						ap.PartNumber,
						componentName);
					continue;
				}
				CreateCutListItemOrPart(cuts, miscParts, label, ap, part, length, elevationId);
			}
		}


		/// <summary>
		/// Adds one door leaf part. Count parts give Quantity counted items, and other non-Optimize
		/// parts give a counted item of length × Quantity. Optimize parts with an exact length are
		/// cut at it, as elsewhere; without one, the length is broken into pieces no longer than
		/// the part's stock length.
		/// </summary>
		private void CreateCutForDoorLeaves(Part partInfo,
			AssemblyPart assemblyPart,
			double length,
			string label,
			ICollection<CutListItem> cuts,
			ICollection<MiscPartListItem> miscParts,
			string elevationId)
		{
			var cutListItemLengths = new List<double>();

			if (partInfo.Handling != PartHandling.Optimize)
			{
				if (partInfo.Handling == PartHandling.Count)
				{
					miscParts.Add(CreateCountedMiscPart(partInfo.PartNumber, assemblyPart.Quantity));
				}
				else
				{
					miscParts.Add(CreateCountedMiscPart(partInfo.PartNumber, length * assemblyPart.Quantity));
				}
			}
			else
			{
				if (assemblyPart.ExactLength != null)
				{
					if (assemblyPart.SpacingPartEveryDistance > 0)
					{
						int linearQuantity = GetQuantityForSpacedPart(assemblyPart, length);
						var cutListItem = CreateCutListItem(assemblyPart,
							partInfo.PartNumber,
							assemblyPart.ExactLength.Value,
							label,
							elevationId);
						cutListItem.Quantity = linearQuantity * assemblyPart.Quantity;
						cuts.Add(cutListItem);
					}
					else
					{
						var cutListItem = CreateCutListItem(assemblyPart,
							partInfo.PartNumber,
							assemblyPart.ExactLength.Value,
							label,
							elevationId);
						cuts.Add(cutListItem);
					}
				}
				else
				{
					// A length shorter than the stock part becomes one cut. A longer one becomes
					// full stock pieces plus the remainder: stock 240 and length 500 give 240, 240
					// and 20, labelled label, label/2 and label/3.
					if (partInfo.Length > length)
					{
						cutListItemLengths.Add(length);
					}
					else
					{
						cutListItemLengths.Add(partInfo.Length);
						var lengthSum = (double)partInfo.Length;
						while (lengthSum + partInfo.Length < length)
						{
							cutListItemLengths.Add(partInfo.Length);
							lengthSum += partInfo.Length;
						}
						cutListItemLengths.Add(length - lengthSum);
					}

					var i = 1;
					foreach (var cutListItemLength in cutListItemLengths)
					{
						var finalLabel = label + (i == 1 ? string.Empty : "/" + i);
						var cutListItem = CreateCutListItem(assemblyPart, partInfo.PartNumber, cutListItemLength,
							finalLabel, elevationId);
						cuts.Add(cutListItem);
						i++;
					}
				}
			}
		}

		/// <summary>
		/// Generates a receptor's back-member parts per fragment across all its runs, then its
		/// splice parts from the runs' summed SpliceCount. A null receptor adds nothing, while a
		/// receptor without an assembly throws.
		/// </summary>
		private void GenerateReceptorParts(ElevationMetadata elevationMetadata, MetaReceptor metaReceptor,
			Dictionary<string, Part> jobParts, List<CutListItem> cuts, List<MiscPartListItem> miscParts,
			string labelFormat, string parentCommandId)
		{
			if (metaReceptor == null)
			{
				return;
			}
			var receptorAssembly = metaReceptor.Assembly;

			if (receptorAssembly == null)
			{
				throw new NullReferenceException("Receptor Assembly property is unexpectedly null");
			}
			var elevationId = elevationMetadata.ElevationId;

			foreach (var ap in receptorAssembly.AssemblyParts.Where(ap => ap.Member == MemberType.B))
			{
				var found = jobParts.TryGetValue(ap.PartNumber, out var partInfo);
				if (!found)
				{
					_errorList.AddElevationError(elevationMetadata.ElevationId, "E005", ErrorSeverity.Error,
						ap.PartNumber,
						receptorAssembly.Name ?? "");
					continue;
				}

				// An exact length without spacing gives one item per fragment across all runs: a
				// cut labelled with the running index, "sr-0" and "sr-1", for Optimize, or for any
				// other handling, Count included, a lineal item of the exact length.
				if (ap.ExactLength != null && ap.SpacingPartEveryDistance <= 0)
				{
					var i = 0;
					while (i < metaReceptor.ReceptorRuns.Sum(r => r.ReceptorFragments.Count))
					{
						if (partInfo.Handling == PartHandling.Optimize)
						{
							var cutListItem = CreateCutListItem(ap,
								partInfo.PartNumber,
								ap.ExactLength.Value,
								string.Format(labelFormat, i),
								elevationId);
							cuts.Add(cutListItem);
						}
						else
						{
							miscParts.Add(CreateLinealMiscPart(
												partInfo.PartNumber,
												ap.ExactLength.Value,
												ap.Quantity
												));
						}
						i++;
					}

					continue;
				}

				// Non-Count parts are measured per fragment, with the index i running across all
				// runs so labels stay unique within the receptor.
				if (partInfo.Handling != PartHandling.Count)
				{
					var length = 0.0;
					var i = 0;
					foreach (var fragment in metaReceptor.ReceptorRuns.SelectMany(r => r.ReceptorFragments))
					{
						length = GetFarthestHorizontalPointsLength(receptorAssembly.Profile, fragment);
						length += ap.LengthAdjustment.GetValueOrDefault();
						// A spaced exact-length part gets one item per fragment whose quantity is
						// the spaced count over the fragment times Quantity.
						if (ap.ExactLength != null && ap.SpacingPartEveryDistance > 0)
						{
							var receptorExactLength = ap.ExactLength.Value;
							var spacingQuantity = GetQuantityForSpacedPart(ap, length) * ap.Quantity;
							if (partInfo.Handling == PartHandling.Optimize)
							{
								var cutListItem = CreateCutListItem(ap,
									partInfo.PartNumber,
									receptorExactLength,
									string.Format(labelFormat, i),
									elevationId);
								cutListItem.Quantity = spacingQuantity;
								cuts.Add(cutListItem);
							}
							else
							{
								miscParts.Add(CreateLinealMiscPart(
												partInfo.PartNumber,
												receptorExactLength,
												spacingQuantity
												));
							}
						}
						else if (partInfo.Handling == PartHandling.Optimize)
						{
							var cutListItem = CreateCutListItem(ap,
								partInfo.PartNumber,
								length,
								string.Format(labelFormat, i),
								elevationId);
							cuts.Add(cutListItem);
						}
						else
						{
							miscParts.Add(CreateLinealMiscPart(
								partInfo.PartNumber,
								length,
								ap.Quantity
								));
						}

						i++;
					}
				}
				else
				{
					// Count parts take Quantity once for the whole receptor, or the spaced count
					// over each non-excluded run's width RightX - X, summed: widths 48 and 96 with
					// edge distance 2 and spacing 12 give 5 + 9 = 14.
					var qty = 0;
					if (ap.SpacingPartEveryDistance <= 0)
					{
						qty = ap.Quantity;
					}
					else
					{
						qty = 0;
						foreach (var receptorHorizontalPart in metaReceptor.ReceptorRuns.Where(hp => ! hp.IsExcluded))
						{
							qty += GetQuantityForSpacedPart(ap, receptorHorizontalPart.RightX - receptorHorizontalPart.X) * ap.Quantity;
						}
					}

					if (qty > 0)
					{
						var partListItem = CreateCountedMiscPart(partInfo.PartNumber, qty);
						miscParts.Add(partListItem);
					}
				}
			}

			var componentName = receptorAssembly.Name;
			var spliceParts = receptorAssembly.SpliceParts;
			// Splice counts are summed over every run, excluded or not.
			var spliceCount = metaReceptor.ReceptorRuns.Sum(r => r.ReceptorFragments.SpliceCount);

			GenerateSpliceParts(elevationMetadata, jobParts, miscParts, spliceParts, spliceCount, componentName);
		}

		/// <summary>
		/// Makes a counted item with no Length; the quantity is a double, so callers also pass
		/// lengths through it.
		/// </summary>
		private MiscPartListItem CreateCountedMiscPart(string partNumber, double quantity)
		{
			var miscPartListItem = new MiscPartListItem
			{
				PartNumber = partNumber,
				Quantity = quantity
			};
			return miscPartListItem;
		}

		/// <summary>
		/// Makes a lineal item; quantity defaults to 1 when a caller folds the multiple into the
		/// length.
		/// </summary>
		private MiscPartListItem CreateLinealMiscPart(string partNumber, double length, double quantity = 1)
		{
			var miscPartListItem = new MiscPartListItem
			{
				PartNumber = partNumber,
				Length = length,
				Quantity = quantity
			};
			return miscPartListItem;
		}

		/// <summary>
		/// For cuts with no assembly part behind them: quantity 1 and sixteenth precision.
		/// </summary>
		private CutListItem CreateCutListItem(AssemblyType assemblyType, string partNumber, double length, string label, string elevationId)
		{
			var part = new CutListItem(partNumber, elevationId, label)
			{
				AssemblyType = assemblyType,
				Quantity = 1,
				Length = MathEx.RoundToPrecision(length, PRECISION_SIXTEENTH),
			};
			return part;
		}

		/// <summary>
		/// The quantity comes from the assembly part, and a length adjustment or exact length set
		/// on a 32nd switches both the rounding and the stored Precision to PRECISION_THIRTYSECOND.
		/// </summary>
		private CutListItem CreateCutListItem(AssemblyPart assemblyPart, string partNumber, double length, string label, string elevationId)
		{
			var part = new CutListItem(partNumber, elevationId, label)
			{
				AssemblyType = assemblyPart.AssemblyType,
				Quantity = assemblyPart.Quantity,
				Length = MathEx.RoundToPrecision(length, LengthOptionIsAt32ndPrecision(assemblyPart) ? PRECISION_THIRTYSECOND : PRECISION_SIXTEENTH),
				Precision = LengthOptionIsAt32ndPrecision(assemblyPart) ? PRECISION_THIRTYSECOND : PRECISION_SIXTEENTH,
			};
			return part;
		}

		/// <summary>
		/// True when either value is non-zero and a multiple of 1/32 but not of 1/16: 3/32
		/// qualifies, while 1/8 and 0 do not. These are exact binary fractions, so the remainders
		/// are exact.
		/// </summary>
		private static bool LengthOptionIsAt32ndPrecision(AssemblyPart assemblyPart)
		{
			return
				(assemblyPart.LengthAdjustment != null &&
				assemblyPart.LengthAdjustment != 0 &&
				assemblyPart.LengthAdjustment % ONE_SIXTEENTH != 0 &&
					assemblyPart.LengthAdjustment % ONE_THIRTYSECOND == 0) ||
				(assemblyPart.ExactLength != null &&
				assemblyPart.ExactLength != 0 &&
				assemblyPart.ExactLength % ONE_SIXTEENTH != 0 &&
						assemblyPart.ExactLength % ONE_THIRTYSECOND == 0);
		}

		/// <summary>
		/// The step sizes tested by LengthOptionIsAt32ndPrecision.
		/// </summary>
		private const double ONE_THIRTYSECOND = (1.0 / 32.0);
		private const double ONE_SIXTEENTH = (1.0 / 16.0);
		/// <summary>
		/// Precision arguments passed to MathEx.RoundToPrecision and stored on cut items.
		/// </summary>
		private const int PRECISION_SIXTEENTH = 4;
		private const int PRECISION_THIRTYSECOND = 5;

		/// <summary>
		/// For all cuts (partListItem) in generated list that have a matching modification, replace the cut in the
		/// generated list with the modified item. For any modifications that don't match a generated cut, just add the
		/// modified item as an 'Added' cut.
		/// </summary>
		/// <param name="generatedCutList">the primary unchangable cut list - a list of cuts that are generated by the system</param>
		/// <param name="cutListModifications">the list of cut modifications to merge with the primary cut list</param>
		/// <param name="elevation">the elevation this cutlist is for. We'll attach to each item for charting's sake</param>
		/// <param name="job">the job whose parts and finishes give each changed cut its finish, as a generated cut gets it</param>
		/// <returns></returns>
		public List<CutListItem> MergeGeneratedCutsWithUserChangesSync(
			List<CutListItem> generatedCutList,
			List<CutListModification> cutListModifications,
			Elevation elevation,
			Job job)
		{
			// Cuts whose length is zero or less are dropped first; with no modifications, the
			// filtered list is returned as it is.
			var mergedCutList = generatedCutList.Where(c => c.Length > 0).ToList();

			if (cutListModifications.Count == 0)
			{
				return mergedCutList;
			}

			// Only the first item per key enters the dictionary; later items with that key add
			// their quantity into it, changing that item in place.
			var generatedCutsByKey = new Dictionary<string, CutListItem>();
			foreach (var cutListItem in mergedCutList)
			{
				try
				{
					generatedCutsByKey.TryGetValue(cutListItem.Key, out var matchingCut);
					if (matchingCut == null)
					{
						generatedCutsByKey.Add(cutListItem.Key, cutListItem);
					}
					else
					{
						matchingCut.Quantity += cutListItem.Quantity;
					}
				}
				catch (Exception ex)
				{
					throw new Exception("Issue adding cut to cut list with key '" + cutListItem.Key + "'", ex);
				}
			}

			// A changed cut is made in the finish a generated cut of its part gets: the elevation's,
			// else the job's, as the part is priced in it.
			var finishesById = job.Finishes.ToDictionary(f => f.Id);
			// FinishOf gives null when the job has no part with that number or the part has no
			// price list.
			Finish FinishOf(string partNumber) => job.Parts.FirstOrDefault(p => p.PartNumber == partNumber) is { Prices: not null } part
				? PartSelectionHelpers.DetermineFinishToUse(part, finishesById, elevation.FinishId ?? job.FinishId).Finish : null;

			foreach (var modification in cutListModifications)
			{
				// State is set on the DeepCopy result rather than on the modification in the
				// caller's list.
				var clonedModification = modification.DeepCopy();
				var key = clonedModification.Key;
				// A modification that is not Deleted becomes Modified when its key matches a
				// generated cut, or Added when it does not.
				if (clonedModification.State != CutListItemState.Deleted)
				{
					// The match is by Key alone, so a modification finds its generated cut only
					// while the generated Key stays the same.
					if (generatedCutsByKey.ContainsKey(key))
					{
						clonedModification.State = CutListItemState.Modified;
					}
					else
					{
						clonedModification.State = CutListItemState.Added;
					}
				}

				// Added items are appended after all generated cuts, in modification order.
				if (clonedModification.State == CutListItemState.Added)
				{
					var clonedModifiedCutListItem = CutListItemMapping.FromModification(clonedModification, FinishOf(clonedModification.PartNumber), elevation);
					mergedCutList.Add(clonedModifiedCutListItem);
				}
				else
				{
					// Modified and Deleted items replace the matching generated cut at the same
					// position, with the match found by reference. A Deleted modification with
					// no matching key is dropped.
					if (generatedCutsByKey.TryGetValue(key, out var originalCutListItem))
					{
						var clonedModifiedCutListItem = CutListItemMapping.FromModification(clonedModification, FinishOf(clonedModification.PartNumber), elevation);
						var originalItemIndex = mergedCutList.IndexOf(originalCutListItem);

						if (originalItemIndex >= 0)
						{
							mergedCutList[originalItemIndex] = clonedModifiedCutListItem;
						}
					}
				}
			}
			return mergedCutList;
		}
	}
}
