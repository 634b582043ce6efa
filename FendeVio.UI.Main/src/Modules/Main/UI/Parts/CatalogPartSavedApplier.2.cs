/*
 * Keeps a vendor's cached catalog part data in line with a saved part without a full reload.
 * TryApply checks the save event against the active vendor and the part-number dictionary, renames
 * the dictionary key and any assembly rows when the part number changed, then swaps the saved Part
 * into each displayed collection. It returns false and changes nothing when the event has another
 * scope or vendor, the dictionary is null, or the part is not already in it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Assemblies;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.UI.Parts
{
    internal static class CatalogPartSavedApplier
    {
        public static bool TryApply(
            PartSavedEventArgs args,
            string vendorId,
            IDictionary<string, Part>? partsByPartNumber,
            ObservableCollection<FendeVio.Models.Part> parts,
            ObservableCollection<PartListLookupItem> partsList,
            ObservableCollection<FendeVio.Models.Part> linealParts,
            ObservableCollection<FendeVio.Models.Part> countParts,
            ObservableCollection<FendeVio.Models.Part> extrusionParts,
            IEnumerable<IAssemblyViewModel>? assemblies)
        {
            if (args.Scope != ObjectScope.Catalog)
            {
                return false;
            }

            if (string.IsNullOrEmpty(vendorId) || args.VendorId != vendorId)
            {
                return false;
            }

            if (partsByPartNumber == null)
            {
                return false;
            }

            // When the event carries no previous number, the part is treated as not renamed and is
            // looked up under its current number.
            var previousPartNumber = string.IsNullOrEmpty(args.PreviousPartNumber)
                ? args.Part.PartNumber
                : args.PreviousPartNumber;

            // Only parts already in the dictionary are updated, so a part that is not yet listed
            // yields false.
            if (string.IsNullOrEmpty(previousPartNumber) || !partsByPartNumber.ContainsKey(previousPartNumber))
            {
                return false;
            }

            // Example: renaming "A100" to "A101" removes key "A100" and points assembly rows
            // reading "A100" at "A101". Removing the old key keeps the dictionary from holding the
            // part under two numbers. With equal numbers this block is skipped.
            if (!string.Equals(previousPartNumber, args.Part.PartNumber, StringComparison.Ordinal))
            {
                partsByPartNumber.Remove(previousPartNumber);
                RetargetAssemblyPartNumbers(assemblies, previousPartNumber, args.Part.PartNumber);
            }

            // Indexer assignment adds the new key or overwrites the existing entry.
            partsByPartNumber[args.Part.PartNumber] = args.Part;

            ReplacePart(parts, args.Part, previousPartNumber);
            ReplacePart(linealParts, args.Part, previousPartNumber);
            ReplacePart(countParts, args.Part, previousPartNumber);
            ReplacePart(extrusionParts, args.Part, previousPartNumber);
            ReplaceLookup(partsList, args.Part, previousPartNumber);

            return true;
        }

        private static void RetargetAssemblyPartNumbers(
            IEnumerable<IAssemblyViewModel>? assemblies,
            string previousPartNumber,
            string partNumber)
        {
            if (assemblies == null)
            {
                return;
            }

            foreach (var assembly in assemblies)
            {
                Retarget(assembly.AssemblyParts, previousPartNumber, partNumber);
                Retarget(assembly.SplicedParts, previousPartNumber, partNumber);
                Retarget(assembly.EndDamParts, previousPartNumber, partNumber);
            }
        }

        private static void Retarget(IEnumerable<AssemblyPartViewModel>? rows, string previousPartNumber, string partNumber)
        {
            if (rows == null)
            {
                return;
            }

            foreach (var row in rows)
            {
                if (row.PartNumber == previousPartNumber)
                {
                    row.PartNumber = partNumber;
                }
            }
        }

        private static void ReplacePart(ObservableCollection<FendeVio.Models.Part>? list, Part saved, string previousPartNumber)
        {
            if (list == null)
            {
                return;
            }

            for (var i = 0; i < list.Count; i++)
            {
                // A row matches on Id or on the old part number. Only the first match in each list
                // is replaced, and assigning by index raises the collection's replace
                // notification.
                if (list[i].Id == saved.Id || list[i].PartNumber == previousPartNumber)
                {
                    list[i] = saved;
                    break;
                }
            }
        }

        private static void ReplaceLookup(ObservableCollection<PartListLookupItem>? list, Part saved, string previousPartNumber)
        {
            if (list == null)
            {
                return;
            }

            foreach (var item in list)
            {
                // The lookup item stays in the list and only its Part is swapped, so bindings to
                // the item keep the same object.
                if (item.Part.Id == saved.Id || item.PartNumber == previousPartNumber)
                {
                    item.Part = saved;
                    break;
                }
            }
        }
    }
}
