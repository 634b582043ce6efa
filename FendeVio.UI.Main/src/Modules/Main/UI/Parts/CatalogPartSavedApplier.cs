/*
 * Applies a just-saved catalog part to one editor's in-memory state. The save is ignored unless it
 * is catalog-scoped, belongs to this editor's vendor and its lookup key is already in the
 * dictionary. When the part number changed, the old dictionary key is dropped and assembly rows
 * that pointed at the old number are renamed. Then the saved Part goes into the dictionary and
 * replaces the first match in each list. The caller shares the dictionary, lists and assemblies,
 * and they are changed in place.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Parts;

/// <summary>
/// Swaps the newly saved Part into a catalog editor's local collections and retargets assembly rows
/// that referenced a renamed part number.
/// </summary>
internal static class CatalogPartSavedApplier
{
    /// <summary>
    /// Replaces the matching entry in each local collection with the newly saved Part.
    /// Returns false if the save is not a model change this editor can apply.
    /// </summary>
    public static bool TryApply(
        PartSavedEventArgs args,
        string vendorId,
        IDictionary<string, Part> partsByPartNumber,
        ObservableCollection<Part> parts,
        ObservableCollection<PartListLookupItem> partsList,
        ObservableCollection<Part> linealParts,
        ObservableCollection<Part> countParts,
        ObservableCollection<Part> extrusionParts,
        IEnumerable<IAssemblyViewModel> assemblies)
    {
        // Only catalog saves for this editor's vendor apply.
        if (args.Scope != FendeVio.UI.Common.UI.ObjectScope.Catalog) return false;
        // An empty or null vendorId rejects every save, so an editor without a vendor never
        // changes.
        if (string.IsNullOrEmpty(vendorId) || args.VendorId != vendorId) return false;
        if (partsByPartNumber == null) return false;

        // A rename supplies the old number, which is the key the dictionary still holds. For
        // example, renaming "A1" to "A2" gives the key "A1"; a plain edit of "A1" also gives "A1".
        var key = string.IsNullOrEmpty(args.PreviousPartNumber)
            ? args.Part.PartNumber
            : args.PreviousPartNumber;

        // A key this editor never loaded means the part is not shown here, so the save leaves
        // everything untouched.
        if (string.IsNullOrEmpty(key) || !partsByPartNumber.ContainsKey(key)) return false;

        // The comparison is ordinal and case-sensitive, so changing "a1" to "A1" counts as a
        // rename and retargets assembly rows.
        if (!string.Equals(key, args.Part.PartNumber, System.StringComparison.Ordinal))
        {
            // The old key is removed before the new entry is written, so the dictionary never
            // holds the same part under two numbers.
            partsByPartNumber.Remove(key);
            RetargetAssemblyPartNumbers(assemblies, key, args.Part.PartNumber);
        }

        // Indexer assignment either adds the renamed entry or overwrites the existing one for an
        // unchanged number.
        partsByPartNumber[args.Part.PartNumber] = args.Part;
        ReplacePart(parts, args.Part, key);
        ReplacePart(linealParts, args.Part, key);
        ReplacePart(countParts, args.Part, key);
        ReplacePart(extrusionParts, args.Part, key);
        ReplaceLookup(partsList, args.Part, key);
        return true;
    }

    private static void RetargetAssemblyPartNumbers(
        IEnumerable<IAssemblyViewModel> assemblies, string previousPartNumber, string partNumber)
    {
        if (assemblies == null) return;
        foreach (var assembly in assemblies)
        {
            Retarget(assembly.AssemblyParts, previousPartNumber, partNumber);
            Retarget(assembly.SplicedParts, previousPartNumber, partNumber);
            Retarget(assembly.EndDamParts, previousPartNumber, partNumber);
        }
    }

    private static void Retarget(IEnumerable<FramingSystems.AssemblyPartViewModel> rows, string previousPartNumber, string partNumber)
    {
        if (rows == null) return;
        foreach (var row in rows)
        {
            // String equality here is ordinal, matching the rename test in TryApply.
            if (row.PartNumber == previousPartNumber)
                row.PartNumber = partNumber;
        }
    }

    private static void ReplacePart(ObservableCollection<Part> list, Part saved, string previousPartNumber)
    {
        if (list == null) return;
        for (var i = 0; i < list.Count; i++)
        {
            // A row matches by Id or by the old part number; only the first match is replaced, and
            // then the scan stops.
            if (list[i].Id == saved.Id || list[i].PartNumber == previousPartNumber)
            {
                list[i] = saved;
                return;
            }
        }
    }

    private static void ReplaceLookup(ObservableCollection<PartListLookupItem> list, Part saved, string previousPartNumber)
    {
        if (list == null) return;
        foreach (var item in list)
        {
            // The lookup item itself stays in the list and only its Part is swapped, so bindings
            // to the item survive.
            if (item.Part.Id == saved.Id || item.PartNumber == previousPartNumber)
            {
                item.Part = saved;
                return;
            }
        }
    }
}
