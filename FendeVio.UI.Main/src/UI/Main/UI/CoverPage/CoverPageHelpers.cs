/*
 * Loads an Autodesk cover page template, stored as bytes on the profile view model, into an
 * Eyeshot drawing. It replaces the template's anchor placeholders with attribute text and its
 * image placeholder blocks with pictures. LoadEntities parses the template into the static
 * Entities list, registers every anchor it meets as a view model attribute, and marks which
 * attributes the template uses. DrawEntities then clears the control and rebuilds it from that
 * list, cloning text with substituted values, placing pictures and adding the remaining geometry
 * before regenerating. LoadEntities must run before DrawEntities, since drawing reads only the
 * shared list; GetCoverPageSheet runs both on a new first sheet.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Translators;
using Attribute = devDept.Eyeshot.Entities.Attribute;
using Block = devDept.Eyeshot.Block;
using Environment = System.Environment;
using Point = System.Drawing.Point;
using FendeVio.Models;
using FendeVio.Core.Infrastructure.Diagnostics;

namespace FendeVio.UI.Main.UI.CoverPage;

/// <summary>
/// Holds the parsed template in static state, so all instances read and overwrite the same entity
/// list.
/// </summary>
public class CoverPageHelpers
{
    /// <summary>
    /// Anchor names as they appear inside template text between escaped braces. Of these constants,
    /// this class itself reads only ScaleAnchor, SheetNumberAnchor and TotalSheetsAnchor.
    /// </summary>
    public const string FrameScheduleAnchor = "FRAME SCHEDULE";
    public const string DoorScheduleAnchor = "DOOR SCHEDULE";
    public const string GlassScheduleAnchor = "GLASS SCHEDULE";
    public const string NotesAnchor = "NOTES";
    public const string LegendsAnchor = "LEDGENDS";
    public const string SheetsAnchor = "SHEETS";
    public const string ExclusionsAnchor = "EXCLUSIONS";
    public const string JobNameAnchor = "JOB NAME";
    /// <summary>
    /// The Old... constants are alternative spellings of the anchor declared just above each one.
    /// </summary>
    public const string OldJobNameAnchor = "JOBNAME";
    public const string VendorNameAnchor = "VENDOR NAME";
    public const string BoxOneAnchor = "BOX 1";
    public const string BoxTwoAnchor = "BOX 2";
    public const string BoxThreeAnchor = "BOX 3";
    public const string BoxFourAnchor = "BOX 4";
    public const string DrawnByAnchor = "DRAWN BY";
    public const string OldDrawnByAnchor = "ESTIMATOR";
    public const string DateAnchor = "DATE";
    public const string OldDateAnchor = "CURRENTDATE";
    public const string ScaleAnchor = "SCALE";
    public const string SheetNumberAnchor = "SHEET NUMBER";
    public const string OldSheetNumberAnchor = "SHEETNUMBER";
    public const string TotalSheetsAnchor = "TOTAL SHEETS";
    public const string OldTotalSheetsAnchor = "TOTALSHEETS";
    public const string JobNumberAnchor = "JOB NUMBER";
    public const string OldJobNumberAnchor = "JOBNUMBER";

    private readonly ILogger<CoverPageHelpers> _logger;

    /// <summary>
    /// Normalized base anchor names found in the most recent template load. It is cleared at the
    /// start of each LoadEntities and filled by MarkAttributeAsVisible.
    /// </summary>
    private HashSet<string> _availableAttributesInCurrentTemplate = new();

    /// <summary>
    /// Each new instance resets the static Entities list, discarding entities loaded through any
    /// other instance.
    /// </summary>
    public CoverPageHelpers(ILogger<CoverPageHelpers> logger)
    {
        Entities = [];
        _logger = logger;
    }

    /// <summary>
    /// Static, so every instance shares one list. It is filled by the Load... methods and read by
    /// the Update... methods during drawing.
    /// </summary>
    public static List<Entity> Entities { get; set; }

    /// <summary>
    /// Returns the live set itself, so later loads change what a caller holds.
    /// </summary>
    public HashSet<string> GetAvailableAttributesInCurrentTemplate() => _availableAttributesInCurrentTemplate;

    /// <summary>
    /// Parses the template and adds its entities to the control. It then splits them by kind into
    /// the shared list and syncs the view model's attributes and image mappings with the anchors
    /// and placeholders found. showAnchors is not read here.
    /// </summary>
    public void LoadEntities(Job job, CoverPageProfileViewModel vm, Drawing eyeshotControl, bool showAnchors)
    {
        try
        {
            // Without template bytes nothing is reloaded, and the shared list keeps whatever the
            // previous load left in it.
            if (vm.CoverPageTemplateBytes == null)
            {
                return;
            }

            using (var stream = new MemoryStream(vm.CoverPageTemplateBytes))
            {
                // The shared list is emptied before the new template is read, so entities from a
                // previous template are not drawn again.
                if (Entities == null)
                {
                    Entities = new List<Entity>();
                }
                else
                {
                    Entities.Clear();
                }

                // Drops placeholder blocks from an earlier load before importing, so they are not
                // in the name clash check below. The index is stepped back after each removal
                // because the next block moves into the freed slot.
                for (var i = 0; i < eyeshotControl.Blocks.Count; i++)
                {
                    var block = eyeshotControl.Blocks[i];
                    if (block.Name.Contains("IMG_PLACEHOLDER"))
                    {
                        eyeshotControl.Blocks.Remove(block);
                        i--;
                    }
                }

                var fileInfo = NativeDrawingTracer.DescribeBytes(vm.CoverPageTemplateBytes, "CoverPageTemplate");
                // External references, proxies, OLE objects and layouts are all read rather than
                // skipped.
                var readAutodesk = new ReadAutodesk(stream)
                {
                    SkipExternalReferences = false,
                    SkipProxies = false,
                    SkipOleObjects = false,
                    SkipLayouts = false
                };
                using (NativeDrawingTracer.Phase("CoverPage.ReadAutodesk.DoWork", fileInfo))
                {
                    readAutodesk.DoWork();
                }

                using (NativeDrawingTracer.Phase("CoverPage.FillAllCollectionsData", fileInfo))
                {
                    // Copies the reader's blocks, layers, styles and other tables into the
                    // control's document; name clashes are handled by the numerical postfix
                    // policy.
                    readAutodesk.FillAllCollectionsData(eyeshotControl.Document,
                        conflictPolicy.AddNumericalPostfix);
                }

                // Lists template block names already present in the control, only so they can be
                // reported in the warning below.
                var intersect = readAutodesk.Blocks.Select(b => b.Name)
                    .Intersect(eyeshotControl.Blocks.Select(b => b.Name));

                if (intersect.Any())
                {
                    _logger.LogWarning("The following blocks of the cover page already exist in the document and will not be imported: " + string.Join(", ", intersect));
                }

                // If the reader returned no top level entities, the entities of a block named
                // "RootBlock" are imported instead, when it exists and has any.
                if (readAutodesk.Entities.Count > 0)
                {
                    eyeshotControl.Entities.AddRange(readAutodesk.Entities);
                    _logger.LogInformation($"Added {readAutodesk.Entities.Count} entities to the drawing.");
                }
                else
                {
                    if (readAutodesk.Blocks.TryGetValue("RootBlock", out Block rootBlock))
                    {
                        if (rootBlock.Entities.Count > 0)
                        {
                            eyeshotControl.Entities.AddRange(rootBlock.Entities);
                            _logger.LogInformation($"Added {rootBlock.Entities.Count} to the drawing (from the Root Block).");
                        }
                        else
                        {
                            _logger.LogError("No entities found to import.");
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(readAutodesk.Log))
                {
                    _logger.LogWarning($"Reading the cover page file produced the the following log: {readAutodesk.Log}");
                }
                _logger.LogInformation("Reading the cover page file completed.");

                // Shifts every parsed entity by the top margin on both X and Y; e.g. a margin of
                // 0.5 moves a point at (1, 2) to (1.5, 2.5). The shift is applied to the same
                // objects later stored in the shared list, so the drawn cover page carries it too.
                var translate = vm.TopMargin;

                foreach (var entity in readAutodesk.Entities)
                {
                    entity.Translate(translate, translate, 0);
                }

                // All attributes start as not visible; the loaders below mark only those whose
                // anchors the new template contains.
                this._availableAttributesInCurrentTemplate.Clear();
                foreach (var attribute in vm.Attributes)
                {
                    attribute.IsVisibleInCurrentTemplate = false;
                }

                // Text loaders run first so that any attributes they create are in the snapshot
                // passed to LoadAttributeEntities. That method returns its new attributes instead
                // of adding them, and they are added to the view model just after.
                LoadMultiLineTextEntities(vm, readAutodesk, eyeshotControl, job);
                LoadTextEntities(vm, readAutodesk, eyeshotControl, job);
                // ToList takes a copy, so the view model collection is not changed while
                // LoadAttributeEntities searches it.
                var newCreatedAttributes = LoadAttributeEntities(vm.Attributes.ToList(), readAutodesk, job, eyeshotControl, vm);

                foreach (var newCreatedAttribute in newCreatedAttributes)
                {
                    vm.AddAttribute(newCreatedAttribute);
                }

                // Geometry is added after the text kinds so that the shared list holds text
                // entries before the drawing lines.
                LoadNonTextEntities(readAutodesk);

                // Image mappings are synced last, against the placeholder block names of this
                // template.
                LoadImageBlocksCoverPage(vm, readAutodesk, job);
            }
        }
        catch (Exception exception)
        {
            // Any failure while reading or sorting the template is only logged; the caller gets no
            // exception and the shared list may be partly filled.
            _logger?.LogError(exception, "Error loading entities from cover page template");
        }
    }

    /// <summary>
    /// Rebuilds the control's entities from the shared list: multiline text first, then plain text
    /// clones, then pictures, then every non Text entity. It then regenerates and fits the view.
    /// With the override flag set, values are looked up first in the job's title block attributes
    /// and image mappings.
    /// </summary>
    public void DrawEntities(Job job, Drawing eyeshotControl, CoverPageProfileViewModel jcp, bool showAnchors, bool useTitleBlockAttributesAsOverridesInCoverPageAttributes = false)
    {
        try
        {
            // Everything previously drawn is removed, including the entities LoadEntities added,
            // so only what is rebuilt below is shown.
            eyeshotControl.Entities.Clear();

            UpdateMultiLineTextEntities(eyeshotControl, jcp, showAnchors, job, useTitleBlockAttributesAsOverridesInCoverPageAttributes);
            UpdateTextEntities(job, eyeshotControl, jcp, showAnchors);

            UpdateImageBlocks(eyeshotControl, jcp.ImageMapping?.ToList(), useTitleBlockAttributesAsOverridesInCoverPageAttributes, job, showAnchors);

            // Text entities are left out here because they are shown only through the clones made
            // by the Update... methods.
            IEnumerable<Entity> coverPageEntities = Entities?.Where(e => !(e is Text));

            if (coverPageEntities != null)
            {
                coverPageEntities.Count();
            }

            if (coverPageEntities != null)
            {
                eyeshotControl.Entities.AddRange(coverPageEntities);
            }

            // Add explicit validation to prevent regeneration errors
            try
            {
                // Pre-validate all entities before regeneration to catch problematic MultilineText
                var multilineEntities = eyeshotControl.Entities.OfType<MultilineText>().ToList();
                // Before the regeneration, any MultilineText that fails ValidateMultilineText or
                // holds a control character in either string is dropped from the control.
                var invalidEntities = multilineEntities.Where(e => 
                    !ValidateMultilineText(e) || 
                    ContainsInvalidCharacters(e.TextString) || 
                    ContainsInvalidCharacters(e.Contents)).ToList();
                
                // Remove invalid entities before regeneration to prevent SEHException
                foreach (var invalidEntity in invalidEntities)
                {
                    eyeshotControl.Entities.Remove(invalidEntity);
                    _logger?.LogWarning("Removed invalid MultilineText entity before regeneration: '{TextString}'", invalidEntity.TextString ?? invalidEntity.Contents ?? "null");
                }

                // Regenerates all entities and then shows the sheet from the top, fitted to its
                // extents.
                using (NativeDrawingTracer.Phase("CoverPage.DrawEntities.Regen"))
                {
                    eyeshotControl.Entities.Regen();
                    eyeshotControl.SetView(viewType.Top);
                    eyeshotControl.Invalidate();
                    eyeshotControl.ZoomFit();
                }
            }
            catch (Exception regenEx)
            {
                // Recovery keeps every entity except MultilineText that fails
                // ValidateMultilineText, rebuilds the collection from the kept ones and
                // regenerates again.
                _logger?.LogError(regenEx, "Error during Eyeshot entities regeneration. This may be caused by invalid MultilineText properties.");
                
                // Try to recover by removing problematic entities and regenerating
                try
                {
                    // Remove problematic entities that might cause regeneration failures
                    var problematicEntities = eyeshotControl.Entities
                        .Where(e => e is MultilineText multiText && !ValidateMultilineText(multiText))
                        .ToList();
                    // Entities are gathered into a new list before the collection is cleared,
                    // because the query would otherwise read the collection while it is being
                    // emptied.
                    var validEntities = eyeshotControl.Entities.Where(e => !problematicEntities.Contains(e)).ToList();
                    
                    eyeshotControl.Entities.Clear();
                    eyeshotControl.Entities.AddRange(validEntities);
                    
                    using (NativeDrawingTracer.Phase("CoverPage.DrawEntities.Regen.Recovery"))
                    {
                        eyeshotControl.Entities.Regen();
                        eyeshotControl.SetView(viewType.Top);
                        eyeshotControl.Invalidate();
                        eyeshotControl.ZoomFit();
                    }
                    
                    _logger?.LogInformation("Successfully recovered from regeneration error by filtering invalid entities.");
                }
                catch (Exception recoveryEx)
                {
                    _logger?.LogError(recoveryEx, "Failed to recover from regeneration error.");
                    // The rethrown exception is caught by the outer handler and logged there, so
                    // DrawEntities itself never throws.
                    throw; // Re-throw if recovery also fails
                }
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error drawing entities for cover page");
        }
    }

    /// <summary>
    /// Collects plain Text entities, excluding Attribute and MultilineText. Every entity is stored;
    /// entities that contain anchors also register them as attributes.
    /// </summary>
    private void LoadTextEntities(CoverPageProfileViewModel jcp, ReadAutodesk readAutodesk, Drawing eyeshotControl,
        Job job)
    {
        // ToList takes a copy of the matching entities before any of them are changed.
        foreach (var entity in readAutodesk.Entities.OfType<Text>().Where(e => !(e is Attribute) && !(e is MultilineText)).ToList())
        {
            // Text in the "Standard" style is moved to an "ARIAL" style if the control has one,
            // otherwise to the first style, and stays "Standard" only when the control has no
            // styles at all.
            if (entity.StyleName == "Standard")
            {
                entity.StyleName = eyeshotControl.TextStyles
                    .FirstOrDefault(ts => ts.Name == "ARIAL")?.Name
                    ?? eyeshotControl.TextStyles.FirstOrDefault()?.Name
                    ?? "Standard";
            }

            // Matches anchors written as a backslash and brace pair around letters, digits,
            // hyphens, underscores or spaces. For example, "Job: \{JOB NAME\}" yields "\{JOB
            // NAME\}", and stripping braces and backslashes leaves "JOB NAME".
            var regexForAnchors = new Regex(@"(\\{[a-zA-Z0-9-_\s]+\\})");
            MatchCollection matchesForAnchors = regexForAnchors.Matches(entity.TextString);

            foreach (Match match in matchesForAnchors)
            {
                var anchor = match.Value.Replace("{", "").Replace("}", "").Replace(@"\", "");
                MarkAttributeAsVisible(jcp, anchor);
                // A new attribute is created only when no existing one has the same base anchor.
                // The false third argument differs from the true passed in LoadAttributeEntities
                // and OverrideAnchors.
                if (!jcp.Attributes.Any(i => i.IsBaseAnchor(anchor)))
                {
                    var newAttribute = new CoverPageAttributeViewModel(anchor, job, false);
                    newAttribute.IsVisibleInCurrentTemplate = true;
                    jcp.AddAttribute(newAttribute);
                }
            }

            // Each plain Text is stored whether or not it contains anchors, so UpdateTextEntities
            // sees every one.
            Entities?.Add(entity);
        }
    }

    private void LoadMultiLineTextEntities(CoverPageProfileViewModel jcp, ReadAutodesk readAutodesk,
        Drawing eyeshotControl, Job job)
    {
        // Template multiline text is hidden and coloured by entity; it is shown only through the
        // clones that UpdateMultiLineTextEntities makes.
        foreach (var entity in readAutodesk.Entities.OfType<MultilineText>().ToList())
        {
            entity.Visible = false;
            entity.Color = System.Drawing.Color.HotPink;
            entity.ColorMethod = colorMethodType.byEntity;

            var regexForAnchors = new Regex(@"(\\{[a-zA-Z0-9-_\s]+\\})");
            MatchCollection matchesForAnchors =
                regexForAnchors.Matches(entity.Contents);
            foreach (Match match in matchesForAnchors)
            {
                var anchor = match.Value.Replace("{", "").Replace("}", "").Replace(@"\", "");
                MarkAttributeAsVisible(jcp, anchor);
                // Same test as the negated Any in LoadTextEntities: a new attribute is added only
                // when no existing one matches the base anchor.
                if (jcp.Attributes.All(i => !i.IsBaseAnchor(anchor)))
                {
                    // create new
                    var newAttribute = new CoverPageAttributeViewModel(anchor, job, false);
                    newAttribute.IsVisibleInCurrentTemplate = true;
                    jcp.AddAttribute(newAttribute);
                }

                // The add sits inside the match loop, so a multiline text is stored once per
                // anchor it contains and not at all when it has none.
                Entities?.Add(entity);
            }
        }
    }

    /// <summary>
    /// Drops every carriage return, then turns each line feed into CR LF; e.g. "a\r\nb\nc" becomes
    /// "a\r\nb\r\nc". The input must not be null.
    /// </summary>
    public static string SanitizeMultiline(string raw)
    {
        // first normalize every NL → CRLF, collapsing any existing PELDAVELFs
        return raw
            .Replace("\r", "")
            .Replace("\n", "\r\n");
    }

    /// <summary>
    /// Validates MultilineText properties to prevent SEHException during regeneration
    /// </summary>
    private static bool ValidateMultilineText(MultilineText entity)
    {
        // Accepts only entities with non blank text in TextString or Contents, a positive finite
        // Height and a non negative finite RectWidth. A RectWidth of 0 passes, but a Height of 0
        // fails.
        if (entity == null) return false;
        
        // Check if TextString is null or empty
        if (string.IsNullOrWhiteSpace(entity.TextString) && string.IsNullOrWhiteSpace(entity.Contents)) return false;
        
        // Check for invalid height values that can cause SEHException
        if (entity.Height <= 0 || double.IsNaN(entity.Height) || double.IsInfinity(entity.Height)) return false;
        
        // Check RectWidth validity
        if (entity.RectWidth < 0 || double.IsNaN(entity.RectWidth) || double.IsInfinity(entity.RectWidth)) return false;
        
        return true;
    }

    /// <summary>
    /// Validates text content for control characters that can cause SEHException
    /// </summary>
    private static bool ContainsInvalidCharacters(string text)
    {
        // Null or empty text counts as having no invalid characters.
        if (string.IsNullOrEmpty(text))
            return false;

        // Check for control characters (except common ones like \r\n\t)
        foreach (char c in text)
        {
            // Any control character other than CR, LF or tab makes the text invalid; e.g. a bell
            // character (U+0007) returns true.
            if (char.IsControl(c) && c != '\r' && c != '\n' && c != '\t')
            {
                return true; // Contains control characters that can cause issues
            }
        }

        return false;
    }

    /// <summary>
    /// Loads and creates attribute entities with validation to prevent SEHException
    /// </summary>
    /// <param name="attributes">The title block attribute view models</param>
    /// <param name="readAutodesk">The DWG reader containing entities</param>
    /// <param name="job">The current job</param>
    /// <param name="eyeshotControl">The Eyeshot drawing control</param>
    /// <param name="vm">The cover page profile view model (optional)</param>
    /// <returns>List of newly created attribute view models</returns>
    public List<CoverPageAttributeViewModel> LoadAttributeEntities(
    List<CoverPageAttributeViewModel> attributes,
    ReadAutodesk readAutodesk,
    Job job,
    Drawing eyeshotControl = null,
    CoverPageProfileViewModel vm = null)
    {
        // Only entities of the Attribute type are read here; plain and multiline text are handled
        // by the other loaders.
        var attributeEntites = readAutodesk.Entities.OfType<Attribute>().ToList();

        var newCreatedAttributes = new List<CoverPageAttributeViewModel>();

        foreach (var ent in attributeEntites)
        {
            ent.Visible = false;

            if (vm != null && !string.IsNullOrEmpty(ent.TextString))
            {
                MarkAttributeAsVisible(vm, ent.TextString);
            }

            // Looks first in the supplied attributes, then in the ones created earlier in this
            // call. Two template attributes with the same base anchor therefore produce only one
            // new view model.
            var cent = string.IsNullOrEmpty(ent.TextString)
                ? null
                : attributes.FirstOrDefault(i => i.IsBaseAnchor(ent.TextString)) ??
                  newCreatedAttributes.FirstOrDefault(i => i.IsBaseAnchor(ent.TextString));

            if (cent == null && !string.IsNullOrEmpty(ent.TextString))
            {
                // New attributes are only collected here; the caller decides whether to add them
                // to the view model.
                var newAttribute = new CoverPageAttributeViewModel(ent.TextString, job, true);
                newAttribute.IsVisibleInCurrentTemplate = true;
                newCreatedAttributes.Add(newAttribute);
            }
            else if (cent != null)
            {
                cent.IsVisibleInCurrentTemplate = true;
            }

            if (eyeshotControl != null)
            {
                // The source attribute is regenerated before its Height and Plane are used for the
                // replacement text.
                ent.Regen(new RegenParams(0.01, eyeshotControl));

                // Add validation before creating MultilineText
                if (string.IsNullOrWhiteSpace(ent.TextString) || ent.Height <= 0 || double.IsNaN(ent.Height))
                {
                    _logger?.LogWarning("Skipping MultilineText creation due to invalid parameters: TextString='{TextString}', Height={Height}",
                        ent.TextString ?? "null", ent.Height);
                    // Skipping here comes after the attribute was already registered and marked
                    // visible, so the anchor stays known even though no text is drawn for it.
                    continue;
                }

                var textEntity = new MultilineText(
                    ent.Plane,
                    ent.TextString,
                    50,
                    ent.Height,
                    ent.Height * 1.2, // Line spacing
                    ent.Alignment);

                textEntity.Color = System.Drawing.Color.HotPink;
                textEntity.ColorMethod = colorMethodType.byEntity;

                // Final validation before regeneration
                if (ValidateMultilineText(textEntity))
                {
                    try
                    {
                        textEntity.Regen(new RegenParams(0.01, eyeshotControl));
                        Entities?.Add(textEntity);
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "Error regenerating MultilineText entity with text: '{TextString}'", ent.TextString);
                    }
                }
                else
                {
                    _logger?.LogWarning("Skipping invalid MultilineText entity with text: '{TextString}'", ent.TextString);
                }
            }
        }

        // Returns only attributes that did not exist before the call; existing matches were
        // updated in place.
        return newCreatedAttributes;
    }

    /// <summary>
    /// The query is deferred, so the colouring loop and AddRange each enumerate it. Both see the
    /// same entity objects, so the black colour carries into the shared list.
    /// </summary>
    private void LoadNonTextEntities(ReadAutodesk readAutodesk)
    {
        var noText = readAutodesk.Entities.Where(e => !(e is Text));
        foreach (var entity in noText)
        {
            entity.Color = System.Drawing.Color.Black;
            entity.ColorMethod = colorMethodType.byEntity;
        }

        // Adds every entity that is not a Text, including block references such as the image
        // placeholders read by UpdateImageBlocks.
        Entities?.AddRange(noText);
    }

    /// <summary>
    /// Makes the profile's image mappings follow the template's placeholder blocks: a mapping with
    /// no image is added for each new block name, and mappings whose block is gone are removed.
    /// </summary>
    private void LoadImageBlocksCoverPage(CoverPageProfileViewModel jcp, ReadAutodesk readAutodesk, Job job)
    {
        var blockList = readAutodesk.Blocks
            .Where(b => b.Name.Contains("IMG_PLACEHOLDER")).ToList();

        foreach (var block in blockList)
        {
            // A null ImageMapping collection leaves the profile without mappings and skips both
            // passes.
            if (jcp.ImageMapping != null && !jcp.ImageMapping.Any(b => b?.AnchorName == block.Name))
            {
                jcp.ImageMapping.Add(new ImageMapViewModel(new ImageMapping(block.Name, null), job, jcp.CoverPageDesignerProxy));
            }
        }

        if (jcp.ImageMapping != null)
        {
            // Null entries and mappings for placeholder names absent from this template are
            // removed; the index steps back so the entry that moved into the freed slot is checked
            // too.
            for (int i = 0; i < jcp.ImageMapping.Count; i++)
            {
                var imageMap = jcp.ImageMapping[i];
                if (imageMap == null || !blockList.Any(b => b.Name == imageMap.AnchorName))
                {
                    jcp.ImageMapping.Remove(imageMap);
                    i--;
                }
            }
        }
    }

    /// <summary>
    /// Does the same sync as LoadImageBlocksCoverPage on a caller's list, without a designer proxy,
    /// and returns that same list instance after changing it. Unlike the cover page version it has
    /// no null checks, so the list and its entries must not be null.
    /// </summary>
    public List<ImageMapViewModel> LoadImageBlocksTitleBlockAttributes(List<ImageMapViewModel> currentMappings,
        ReadAutodesk readAutodesk, Job job)
    {
        var blockList = readAutodesk.Blocks
            .Where(b => b.Name.Contains("IMG_PLACEHOLDER")).ToList();

        foreach (var block in blockList)
        {
            if (!currentMappings.Any(b => b.AnchorName == block.Name))
            {
                currentMappings.Add(new ImageMapViewModel(new ImageMapping(block.Name, null), job, null));
            }
        }

        // Mappings whose anchor name matches no placeholder block are removed, stepping the index
        // back after each removal.
        for (int i = 0; i < currentMappings.Count; i++)
        {
            var imageMap = currentMappings[i];
            if (!blockList.Any(b => b.Name == imageMap.AnchorName))
            {
                currentMappings.Remove(imageMap);
                i--;
            }
        }

        return currentMappings;
    }

    /// <summary>
    /// Adds a clone of each stored Text to the control. Anchors in a clone are replaced by
    /// attribute text when an attribute with a non empty body exists; otherwise the clone keeps the
    /// anchor.
    /// </summary>
    private void UpdateTextEntities(Job job, Drawing eyeshotControl, CoverPageProfileViewModel jcp, bool showAnchors)
    {
        if (Entities == null)
        {
            return;
        }

        foreach (var entity in Entities?.OfType<Text>().ToList())
        {
            var textEntity = (Text)entity.Clone();
            // "\P" is the paragraph break code used in drawing text; it is turned into CR LF in
            // the clone.
            textEntity.TextString = textEntity.TextString.Replace(@"\P", "\r\n");

            // find anchors
            var finalTitle = textEntity.TextString;
            var regexForAnchors = new Regex(@"(\\{[a-zA-Z0-9-_\s]+\\})");
            // Matches are taken from the unmodified original text, while replacements are made in
            // the clone's converted copy.
            MatchCollection matchesForAnchors = regexForAnchors.Matches(entity.TextString);
            if (!matchesForAnchors.Any())
            {
                eyeshotControl.Entities.Add(textEntity);
                continue;
            }

            foreach (Match match in matchesForAnchors)
            {
                var anchor = match.Value.Replace("{", "").Replace("}", "").Replace(@"\", "");
                var attribute = jcp.Attributes.FirstOrDefault(i => i.IsBaseAnchor(anchor));
                // Only anchors whose attribute body is not empty are replaced; other anchors stay
                // as written in the text.
                if (attribute != null && attribute.Body != string.Empty)
                {
                    finalTitle = finalTitle.Replace(match.Value, attribute.GetStringFromFullAnchor(anchor));
                    textEntity.TextString = finalTitle;
                    // After substitution, every remaining backslash in the clone is turned into a
                    // line break.
                    textEntity.TextString = textEntity.TextString.Replace("\\", "\r\n");

                    eyeshotControl.Entities.Add(textEntity);
                    // delete/ hide anchor text
                    entity.Visible = false;
                }
                else if (!showAnchors)
                {
                    // When anchors are not shown, the original entity of an anchor without a value
                    // is hidden.
                    entity.Visible = false;
                }
            }
        }
    }

    /// <summary>
    /// For each stored multiline text, looks up the attribute named by its first anchor. It draws a
    /// visible clone with either the anchor name, when the value is empty and anchors are shown, or
    /// the value, when one exists. No clone is drawn when no attribute is found.
    /// </summary>
    private void UpdateMultiLineTextEntities(Drawing eyeshotControl, CoverPageProfileViewModel jcp, bool showAnchors,
        Job job, bool useTitleBlockAttributesAsOverridesInCoverPageAttributes)
    {
        if (Entities == null)
        {
            return;
        }

        var multiLineTexts = Entities?.OfType<MultilineText>().ToList();
        // Title block attributes are copied into cover page attribute view models so they can be
        // matched with the same IsBaseAnchor test.
        var titleBlockAttributes = job.NewTitleBlockAttributes.Select(i =>
            new CoverPageAttributeViewModel(i.Anchor, i.Title, i.Body, i.IsTitleBlockEntity)).ToList();

        foreach (var textEntity in multiLineTexts)
        {
            textEntity.Visible = false;
            // find anchors
            var anchorStr = textEntity.Contents != null ? textEntity.Contents : textEntity.TextString;
            if (textEntity.Contents == null)
            {
                textEntity.Contents = textEntity.TextString;
            }

            var regexForAnchors = new Regex(@"(\\{[a-zA-Z0-9-_\s]+\\})");
            MatchCollection matchesForAnchors =
                regexForAnchors.Matches(anchorStr);
            if (matchesForAnchors.Any())
            {
                // Only the first anchor is used; a text with no anchor is looked up by its whole
                // content.
                anchorStr = matchesForAnchors.First().Value.Replace("{", "").Replace("}", "").Replace(@"\", "");
            }

            CoverPageAttributeViewModel attribute;
            // The scale value always comes from the cover page attributes, even when title block
            // values override the rest, because GetCoverPageSheet sets it there.
            if (useTitleBlockAttributesAsOverridesInCoverPageAttributes && anchorStr != ScaleAnchor)
            {
                // Use title block attributes as overrides if specified
                attribute = titleBlockAttributes.FirstOrDefault(i => i.IsBaseAnchor(anchorStr)) ??
                            jcp.Attributes.FirstOrDefault(i => i.IsBaseAnchor(anchorStr));
            }
            else
            {
                // By default, use cover page attributes
                attribute = jcp.Attributes.FirstOrDefault(i => i.IsBaseAnchor(anchorStr));
            }

            // Stays null when no attribute matches, and then neither branch below draws anything
            // for this entity.
            var stringFromAnchor = attribute?.GetStringFromFullAnchor(anchorStr);

            // An attribute with an empty value is shown by its anchor name, but only when anchors
            // are displayed.
            if (stringFromAnchor == string.Empty & showAnchors)
            {
                var freshText = (MultilineText)textEntity.Clone();

                freshText.Visible = true;
                freshText.Wrap = true;

                freshText.Contents = anchorStr;
                freshText.TextString = anchorStr;
                
                // Pre-validate before adding to avoid regeneration errors
                if (ValidateMultilineText(freshText) && !ContainsInvalidCharacters(anchorStr))
                {
                    try
                    {
                        freshText.Regen(new RegenParams(0.01, eyeshotControl));
                        eyeshotControl.Entities.Add(freshText);
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "Error regenerating MultilineText entity with anchor: '{Anchor}'", anchorStr);
                    }
                }
                else
                {
                    _logger?.LogWarning("Skipping invalid MultilineText entity with anchor: '{Anchor}'", anchorStr);
                }
            }
            else if (!string.IsNullOrEmpty(stringFromAnchor))
            {
                // keep the real‐black “attribute text” at its own location
                var realText = SanitizeMultiline(stringFromAnchor);
                // The clone keeps the template text's position and size, while its text is
                // replaced with the sanitized value and coloured black.
                var eyeshotTextEntity = (MultilineText)textEntity.Clone();

                eyeshotTextEntity.Visible = true;
                eyeshotTextEntity.Wrap = true;
                
                eyeshotTextEntity.Contents = realText;
                eyeshotTextEntity.TextString = realText;
                eyeshotTextEntity.Color = System.Drawing.Color.Black;
                // If the entity is still “Standard”, explicitly pick an ARIAL style (or any fallback)
                if (eyeshotTextEntity.StyleName == "Standard")
                {
                    // Same style fallback as LoadTextEntities: "ARIAL", else the first style, else
                    // "Standard".
                    eyeshotTextEntity.StyleName = eyeshotControl.TextStyles
                        .FirstOrDefault(ts => ts.Name == "ARIAL")?.Name
                        ?? eyeshotControl.TextStyles.FirstOrDefault()?.Name
                        ?? "Standard";
                }
                
                // Pre-validate before adding to avoid regeneration errors
                if (ValidateMultilineText(eyeshotTextEntity) && !ContainsInvalidCharacters(realText))
                {
                    // A clone that fails to regenerate is logged and left out instead of ending
                    // the whole update.
                    try
                    {
                        eyeshotTextEntity.Regen(new RegenParams(0.01, eyeshotControl));
                        eyeshotControl.Entities.Add(eyeshotTextEntity);
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogError(ex, "Error regenerating MultilineText entity with body: '{Body}'", realText);
                    }
                }
                else
                {
                    _logger?.LogWarning("Skipping invalid MultilineText entity with body: '{Body}'", realText);
                }
            }


        }
    }

    private void UpdateImageBlocks(Drawing eyeshotControl, List<ImageMapViewModel> imagemappings,
        bool useTitleBlockAttributesAsOverridesInCoverPageAttributes, Job job, bool showAnchors)
    {
        // Only block references whose block name contains the placeholder marker are treated as
        // image slots.
        var blockReferences = Entities?.OfType<BlockReference>()
            .Where(b => b.BlockName.Contains("IMG_PLACEHOLDER")).ToList();

        if (blockReferences == null)
        {
            return;
        }

        if (blockReferences == null || blockReferences.Count == 0)
        {
            DebugTracer.Write(DebugCategory.Visual, "No image markers found.");
            return;
        }

        var titleBlockMappings = job.TitleBlockImageMappings?.Where(i => i != null).Select(i => new ImageMapViewModel(i, job, null)).ToList() ?? new List<ImageMapViewModel>();

        foreach (var placeholder in blockReferences)
        {
            // The placeholder is regenerated so that its BoxMin and BoxMax, used for the picture
            // size, are current.
            placeholder.Regen(new RegenParams(0.01, eyeshotControl));

            placeholder.Visible = showAnchors;

            placeholder.Color = System.Drawing.Color.HotPink;
            placeholder.ColorMethod = colorMethodType.byEntity;

            var transform = placeholder.Transformation;
            var hasRotation = transform.HasRotation;
            double rotation = 0;
            var swapDims = false;
            if (hasRotation)
            {
                // The first column of the transformation is the placed X axis, and its signed
                // angle from world X is the insertion rotation in radians, counterclockwise
                // positive.
                var dir = new Vector2D(transform[0, 0], transform[1, 0]); // normalised X axis
                rotation = Vector2D.SignedAngleBetween(devDept.Geometry.Vector2D.AxisX, dir); // rad, CCW + 

                // If the block was inserted with a 90‐degree (or –90) rotation,
                // its own “width” and “height” in DWG local coords are the opposite
                // of what we see in the drawing, so we must swap them for our Picture.
                if (Math.Abs(rotation) is (Math.PI / 2))
                {
                    swapDims = true;
                }
            }

            var ip = placeholder.InsertionPoint;
            // The world bounding box gives the size. With a 90 degree rotation, a box 10 wide and
            // 20 tall gives a 20 by 10 picture, which the rotation below turns back to cover 10 by
            // 20.
            var widthDWG = swapDims ? placeholder.BoxMax.Y - placeholder.BoxMin.Y : placeholder.BoxMax.X - placeholder.BoxMin.X;
            var heightDWG = swapDims ? placeholder.BoxMax.X - placeholder.BoxMin.X : placeholder.BoxMax.Y - placeholder.BoxMin.Y;

            var plane = new Plane(ip, Vector3D.AxisZ);

            byte[] rawBytes = null;
            // Without the override flag only the cover page mappings are used; with it, a title
            // block mapping for the same placeholder wins and the cover page mapping is the
            // fallback.
            if (!useTitleBlockAttributesAsOverridesInCoverPageAttributes)
            {
                rawBytes = imagemappings?.FirstOrDefault(i => i.AnchorName == placeholder.BlockName)?.RawBytes;
            }
            else
            {
                rawBytes = titleBlockMappings?.FirstOrDefault(i => i.AnchorName == placeholder.BlockName)?.RawBytes
                           ?? imagemappings?.FirstOrDefault(i => i.AnchorName == placeholder.BlockName)?.RawBytes;
            }

            if (rawBytes != null)
            {
                // The picture is placed on the XY plane with its corner at the placeholder's
                // insertion point. A placeholder with no image bytes gets no picture.
                var imageEntity = new Picture(plane, widthDWG, heightDWG, rawBytes);

                // The same rotation is applied about the insertion point so the picture lines up
                // with the placeholder.
                if (hasRotation)
                {
                    var rot = new Transformation();
                    rot.Rotation(rotation, Vector3D.AxisZ, ip);
                    imageEntity.TransformBy(rot);
                }

                imageEntity.Regen(new RegenParams(0.01, eyeshotControl));
                eyeshotControl.Entities.Add(imageEntity);
            }
        }
    }

    /// <summary>
    /// Builds the cover page as a new first sheet, makes it active, sets the sheet number, sheet
    /// count and scale attributes, then loads and draws the template onto it. It returns null,
    /// adding no sheet, when the template or paper size is missing.
    /// </summary>
    public Sheet GetCoverPageSheet(Drawing EyeshotControl, CoverPageProfileViewModel jcp, Job job,
        bool useTitleBlockAttributesAsOverridesInCoverPageAttributes, string totalSheetCount, string scale)
    {
        if (jcp.CoverPageTemplateBytes == null)
        {
            return null;
        }

        if (jcp.SelectedPaperSize?.PaperSize == null)
        {
            return null;
        }

        // Paper dimensions are divided by 100 and swapped for landscape; e.g. 850 by 1100 gives an
        // 8.5 by 11 sheet in portrait and 11 by 8.5 in landscape.
        var width = jcp.IsLandscape ? jcp.SelectedPaperSize.PaperSize.Height / 100D : jcp.SelectedPaperSize.PaperSize.Width / 100D;
        var height = jcp.IsLandscape ? jcp.SelectedPaperSize.PaperSize.Width / 100D : jcp.SelectedPaperSize.PaperSize.Height / 100D;

        Sheet sheet = new Sheet(linearUnitsType.Decimal, width, height, "Cover Page", angleProjectionType.First);
        // Inserting at index 0 puts the cover page before any existing sheets.
        EyeshotControl.Sheets.Insert(0, sheet);
        EyeshotControl.ActiveSheet = null;
        EyeshotControl.ActiveSheet = sheet;

        // The sheet number, sheet count and scale values are set before loading so the drawing
        // picks them up. When no attribute exists yet, a new one is created with the given
        // value.
        OverrideAnchors(jcp, job, SheetNumberAnchor, "1");
        OverrideAnchors(jcp, job, TotalSheetsAnchor, totalSheetCount);
        OverrideAnchors(jcp, job, ScaleAnchor, scale);

        // showAnchors is false for both calls, so anchors without values are not shown on the
        // produced sheet.
        LoadEntities(job, jcp, EyeshotControl, false);

        DrawEntities(job, EyeshotControl, jcp, false, useTitleBlockAttributesAsOverridesInCoverPageAttributes);

        return sheet;
    }

    /// <summary>
    /// Sets the body of the attribute matching the anchor, or adds a new attribute with that body
    /// when none matches.
    /// </summary>
    private void OverrideAnchors(CoverPageProfileViewModel jcp, Job job, string anchorName, string body)
    {
        var attribute = jcp.Attributes.FirstOrDefault(a => a.IsBaseAnchor(anchorName));
        if (attribute != null)
        {
            attribute.Body = body;
        }
        else
        {
            var attributeViewModel = new CoverPageAttributeViewModel(anchorName, job, true);
            attributeViewModel.Body = body;
            jcp.AddAttribute(attributeViewModel);
        }
    }

    /// <summary>
    /// Marks an attribute as visible if it matches the anchor name
    /// </summary>
    /// <param name="vm">The cover page profile view model</param>
    /// <param name="anchorName">The anchor name to match</param>
    private void MarkAttributeAsVisible(CoverPageProfileViewModel vm, string anchorName)
    {
        // Strip common suffixes
        var baseAnchor = anchorName.ToUpper()
            .Replace("_", " ")
            .Replace(" BODY", " ")
            .Replace(" TITLE", " ")
            .Trim();

        // Track this attribute as available in the current template
        this._availableAttributesInCurrentTemplate.Add(baseAnchor);

        // Mark matching attribute as visible in the view model
        var matchingAttribute = vm.Attributes.FirstOrDefault(a => a.BaseAnchor.ToUpper() == baseAnchor);
        // Matching uses a normalized base anchor: the name is upper cased, underscores become
        // spaces, " BODY" and " TITLE" are removed and the result trimmed. For example,
        // "job_name_body" becomes "JOB NAME". The name is recorded as available even when no
        // attribute matches.
        if (matchingAttribute != null)
        {
            matchingAttribute.IsVisibleInCurrentTemplate = true;
        }
    }
}
