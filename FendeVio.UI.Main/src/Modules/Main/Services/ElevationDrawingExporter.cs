/*
 * Builds one Eyeshot DesignDocument for export that holds a job's elevations and the assembly
 * details of their framing systems. CreateDocumentWithElevations first imports each detail CAD
 * file into a named block, using the document's entity list as scratch space that is emptied after
 * every import. It then sets units and inserts one block per elevation side by side along X. Last,
 * it places the detail blocks in rows below the elevations, one labelled row per framing system.
 * Elevation geometry comes from DrawingService through MakeElevationBlock.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Serialization;
using CalvaVex.MVVM;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FendeVio.Core.Drawing;
using FendeVio.Core.Metadata;
using FendeVio.Models;
using FendeVio.Modules.Main.Services.Drawings;
using FendeVio.Modules.Main.UI.ShopDrawings;

namespace FendeVio.Modules.Main.Services
{
    public class ElevationDrawingExporter
    {
        /// <summary>
        /// Chooses millimetres or inches for the document, the elevation blocks and the gap between
        /// elevations.
        /// </summary>
        private readonly bool _isMetric;
        private readonly Job _job;
        private readonly RoamingDrawingSettings _settings;
        private readonly Dictionary<string, System.Drawing.Color> _glassTypeColors;
        private readonly HandingConvention _handingConvention;

        /// <summary>
        /// Gap between neighbouring elevation blocks in document units: 100 in inches, 600 in
        /// millimetres.
        /// </summary>
        private const double BLOCK_GAP_IN_INCHES = 100d;
        private const double BLOCK_GAP_IN_MILLIMETERS = 600d;

        /// <summary>
        /// Passed both to layer setup and to drawing generation, so layers and generated entities
        /// follow the same flag.
        /// </summary>
        private readonly bool _exportInvisibleLayers;
        public ElevationDrawingExporter(Job job, RoamingDrawingSettings settings, bool isMetric, Dictionary<string, System.Drawing.Color>? glassTypeColors = null, HandingConvention handingConvention = HandingConvention.Legacy, bool exportInvisibleLayers = false)
        {
            _isMetric = isMetric;
            // Job and settings are required, while a missing glass colour map becomes an empty
            // one.
            _job = job ?? throw new System.ArgumentNullException(nameof(job));
            _settings = settings ?? throw new System.ArgumentNullException(nameof(settings));
            _glassTypeColors = glassTypeColors ?? new Dictionary<string, System.Drawing.Color>();
            _handingConvention = handingConvention;
            _exportInvisibleLayers = exportInvisibleLayers;
        }

        /// <summary>
        /// systemDetails is enumerated twice, and Block, BoxMin and BoxMax are set on the objects
        /// it yields, so it must return the same instances both times, as a List does.
        /// </summary>
        public DesignDocument CreateDocumentWithElevations(List<ElevationMetadata> elevationMetadatas, System.IProgress<string> reporter, CancellationToken cancellationToken, IEnumerable<ElevationDetail> systemDetails)
        {
            var doc = InitializeDocument();

            //Setup the document units
            double blockGap;

            //Load in system details
            var assemblyDetailBlocks = new Dictionary<FendeVioResourceName, ElevationDetail>();
            // Details are imported before any elevation is added, because every entity then in
            // doc.Entities is copied into the detail's block.
            foreach (var detail in systemDetails)
            {

                var assemblyDetailPath = detail.DetailFilePath;
                // Details sharing a detail path reuse the first one's block instead of importing
                // the file again; only paths that produced a block are stored, so a path that came
                // out empty is read again.
                if (assemblyDetailBlocks.ContainsKey(assemblyDetailPath))
                {
                    ElevationDetail previous = assemblyDetailBlocks[assemblyDetailPath];
                    detail.Block = previous.Block;
                    continue;
                }
                // Blocks created by the import are appended after this count and trimmed off
                // below; the helper blocks from InitializeDocument sit before it and survive.
                var baseBlockCount = doc.Blocks.Count;
                var ms = new System.IO.MemoryStream(detail.CadFile.Bytes);

                // Eye files go through ReadFile, and every other type goes through ReadAutodesk
                // with layouts, external references, proxies and OLE objects skipped.
                if (detail.CadFile.Type == CadFileType.Eye)
                {
                    var rvStandard = new ReadFile(ms, false, contentType.GeometryAndTessellation);
                    rvStandard.DoWork();
                    rvStandard.FillAllCollectionsData(doc);
                    // Top-level entities are preferred; a file whose geometry sits only inside a
                    // block named RootBlock is taken from that block instead.
                    if (rvStandard.Entities.Count > 0)
                    {
                        doc.Entities.AddRange(rvStandard.Entities);
                    }
                    else if (rvStandard.Blocks.TryGetValue("RootBlock", out Block rootBlock))
                    {
                        doc.Entities.AddRange(rootBlock.Entities);
                    }
                }
                else
                {
                    var rvAutodesk = new ReadAutodesk(ms, null, false, true);
                    rvAutodesk.SkipLayouts = true;
                    rvAutodesk.SkipExternalReferences = true;
                    rvAutodesk.SkipProxies = true;
                    rvAutodesk.SkipOleObjects = true;
                    rvAutodesk.DoWork();
                    rvAutodesk.FillAllCollectionsData(doc);

                    if (rvAutodesk.Entities.Count > 0)
                    {
                        doc.Entities.AddRange(rvAutodesk.Entities);
                    }
                    else if (rvAutodesk.Blocks.TryGetValue("RootBlock", out Block rootBlock))
                    {
                        doc.Entities.AddRange(rootBlock.Entities);
                    }
                }

                //Speed up showing after rendering slow
                doc.Entities.RemoveAll(x => x.LayerName == "Notes" || x.LayerName == "Dims");
                doc.Entities.Reverse();
                
                // References are exploded against doc.Blocks while the imported block definitions
                // still exist, since those definitions are removed below and the detail block must
                // hold plain entities.
                var blockReferences = doc.Entities.OfType<BlockReference>().ToList();

                foreach (var ent in blockReferences.ToList())
                {
                    var deep = ent.ExplodeDeep(doc.Blocks, false).ToList();
                    doc.Entities.Remove(ent);
                    doc.Entities.AddRange(deep);
                }

                // Named by the CadFile key and tagged Inches whatever units the document later
                // gets.
                var block  = new Block(detail.CadFile.Key.ToString(), linearUnitsType.Inches);
                block.Entities.AddRange(doc.Entities);

                while (doc.Blocks.Count > baseBlockCount)
                {
                    doc.Blocks.RemoveAt(baseBlockCount);
                }

                // The block is kept only if no block of that name exists yet and the import
                // produced entities; otherwise this detail gets no Block here and is left out of
                // the layout.
                if (!doc.Blocks.Contains(block.Name) && doc.Entities.Count > 0)
                {
                    doc.Blocks.Add(block);

                    //Set box min/max so positions are calculated correctly for block entity
                    detail.BoxMin = (Point3D)doc.Entities.BoxMin.Clone(); ;
                    detail.BoxMax = (Point3D)doc.Entities.BoxMax.Clone(); ;

                    detail.Block = block;
                    assemblyDetailBlocks.Add(detail.DetailFilePath, detail);
                    //note: it has happened before that when there is no block inserted into doc
                    //that the user gets no feedback on why a system detail didn't get rendered...
                }


                //Everything has been put into a block, cleanup
                doc.Entities.Clear();
            }

            // Units are set only after the imports, which keep their own Inches tag.
            if (_isMetric)
            {
                blockGap = BLOCK_GAP_IN_MILLIMETERS;
                doc.Units = linearUnitsType.Millimeters;
            }
            else
            {
                blockGap = BLOCK_GAP_IN_INCHES;
                doc.Units = linearUnitsType.Inches;
            }

            var insertAt = 0.0;
            var totalCount = elevationMetadatas.Count;
            for (var i = 0; i < totalCount; i++)
            {
                var elevationMetadata = elevationMetadatas[i];
                // Cancellation is checked before each elevation and throws
                // OperationCanceledException, so a cancelled export returns no document.
                cancellationToken.ThrowIfCancellationRequested();
                reporter.Report($"Building model: Adding elevation {i + 1} of {totalCount}.");

                var block = MakeElevationBlock(elevationMetadata);
                doc.Blocks.Add(block);

                _ = block.Entities;
                // The elevation goes in at insertAt on X, and Regen gives the reference the
                // extents used to place the next one.
                var blockReference  = new BlockReference(insertAt, 0.0, 0.0, block.Name, 0.0);
                doc.Entities.Add(blockReference);
                doc.Entities.Regen();

                insertAt += -blockReference.BoxMin.X;
                // The next elevation starts one gap past this one's right edge: a block spanning X
                // 0 to 120 in inches puts the next one at 220.
                insertAt = blockReference.BoxMax.X + blockGap;
            }


            //Creating system detail blocks
            insertAt = 0;
            // Detail rows start 75 units below Y 0, under the elevations.
            var paddingBelowElevations = 75d;
            var insertVector = 0 - paddingBelowElevations;
            // Only details that received a block are laid out, one row per framing system id.
            foreach (var detailGroup in systemDetails.Where(d => d.Block != null).GroupBy(d => d.FramingSystemId))
            {
                insertAt = 0;
                var verticalPositionOffset = 0;
                insertVector = insertVector - verticalPositionOffset;

                //Add a text saying the framing system type here
                var frameType = _job.FramingSystems.First(fs => fs.Id == detailGroup.First().FramingSystemId).Description;
                var typeText = new Text(new Point3D(insertAt, insertVector), frameType, 1);
                doc.Entities.Add(typeText);
                insertVector -= 3;

                var temp = new List<BlockReference>();
                double detailsHeight = 0;
                foreach (var detail in detailGroup)
                {
                    // Each detail is first inserted at the origin so that, after Regen, its
                    // extents give the tallest detail in the row.
                    if (doc.Blocks.Contains(detail.Block.Name))
                    {
                        var detailBlockRef = new BlockReference(0, 0, 0, detail.Block.Name, 0);

                        doc.Entities.Add(detailBlockRef);
                        doc.Entities.Regen(); //troubleshooting problems where blocks overlap, might not be needed
                        temp.Add(detailBlockRef);
                        detailsHeight = System.Math.Max(detailBlockRef.BoxSize.Y, detailsHeight);
                    }
                }

                //Adjust system detail insertion point so it is below elevations
                foreach (var item in temp)
                {
                    // Every reference in the row moves down by the label offset plus the tallest
                    // height: with insertVector at -78 and a tallest detail of 40, each lands at Y
                    // -118.
                    item.InsertionPoint = new Point3D(item.InsertionPoint.X, item.InsertionPoint.Y + insertVector - detailsHeight);
                }
                doc.Entities.Regen();

                //Adjust them to align from left to right
                var leftPadding = 0d;
                foreach (var item in temp)
                {
                    //Push upright by it's bounding box width to match box min to start at 0
                    //Push over by left padding to keep them all separate
                    item.InsertionPoint = new Point3D(
                        item.InsertionPoint.X + item.InsertionPoint.X - item.BoxMin.X + leftPadding,
                        item.InsertionPoint.Y + item.InsertionPoint.Y - item.BoxMin.Y
                        );
                    // Each block is shifted so its left edge sits at leftPadding, which then grows
                    // by the block's width plus 3; widths 20 and 30 put left edges at 0 and 23.
                    leftPadding = leftPadding + 3 + item.BoxMax.X - item.BoxMin.X;
                }
                doc.Entities.Regen();
                // The next framing system's row starts below this one by its tallest height plus
                // 10.
                insertVector = insertVector - 10 - detailsHeight;
            }

            return doc;
        }

        /// <summary>
        /// Sets up line types, hatch patterns, black-and-white layers from the settings and three
        /// helper blocks before any detail import runs.
        /// </summary>
        private DesignDocument InitializeDocument()
        {
            var doc = new DesignDocument();
            DrawingHelpers.SetLineTypes(doc.LineTypes, doc.HatchPatterns);
            
            DrawingHelpers.AddLayers(doc.Layers, _settings, false, ColorDisplay.BlackAndWhite, _exportInvisibleLayers);
            DrawingHelpers.AddGlassReflectionBlock(doc.Blocks);
            DrawingHelpers.AddDoorHandleBlock(doc.Blocks);
            DrawingHelpers.AddDirectionArrowBlock(doc.Blocks, false);

            return doc;
        }

        
        /// <summary>
        /// Builds one block per elevation, named by the elevation's code; metadata whose
        /// ElevationId is missing from the job throws.
        /// </summary>
        private Block MakeElevationBlock(ElevationMetadata elevationMetadata)
        {
            var elevation = _job.Elevations.FirstOrDefault(e => e.Id == elevationMetadata.ElevationId);
            if (elevation == null)
            {
                throw new System.InvalidOperationException($"The elevation metadata has Id '{elevationMetadata.ElevationId}' but no elevation was found with that Id in the job.");
            }

            EntityList entities = GetElevationDrawingEntities(elevationMetadata);
            // Elevation blocks are tagged Millimeters when metric, matching the document itself.
            linearUnitsType elevationUnit = _isMetric ? linearUnitsType.Millimeters : linearUnitsType.Inches;
            var block = new Block(elevation.Code, elevationUnit);
            
            entities.Reverse();
            block.Entities.AddRange(entities);

            return block;
        }

        /// <summary>
        /// Gets the drawing entities for the given elevation metadata.
        /// </summary>
        private EntityList GetElevationDrawingEntities(ElevationMetadata elevationMetadata)
        {
            // A fresh DrawingService is made for each elevation, and its output is copied into a
            // new EntityList that the caller reverses.
            DrawingService drawingService = new DrawingService();
            EntityList entityList = new EntityList();
            entityList.AddRange(
                drawingService.GenerateDrawing(elevationMetadata, _isMetric, _job, _settings, 
                _glassTypeColors, true, _handingConvention, _exportInvisibleLayers));
            return entityList;
        }
    }
}
