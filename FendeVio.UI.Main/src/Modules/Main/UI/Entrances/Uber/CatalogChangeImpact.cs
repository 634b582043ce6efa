using System;
using System.Collections.Generic;
using System.Linq;
using ValvoTec.Controls.Icons;
using CalvaVex.MVVM.Dialogs;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Entrances.Uber
{
   /// <summary>
   /// Builds the impact-aware prompt shown when the user saves an Entrances-grid
   /// change against a catalog item. Pure string-building helpers are exposed so
   /// the message can be unit-tested without instantiating a dialog service.
   /// </summary>
   public static class CatalogChangeImpact
   {
      /// <summary>Maximum number of entrances listed by name.</summary>
      public const int ListedItemLimit = 5;

      // ---------- prompt construction ----------

      /// <param name="otherEntrances">Entrances other than the one being edited
      /// that use the shared leaf. Must be non-empty.</param>
      /// <param name="leafDescription">The leaf's user Description (may be empty).</param>
      public static PromptModalRequest ForSharedDoorLeaf(
         IReadOnlyList<Entrance> otherEntrances,
         string leafDescription)
      {
         // Null and empty lists are rejected, so the prompt always names at least one other
         // entrance.
         if (otherEntrances is null) throw new ArgumentNullException(nameof(otherEntrances));
         if (otherEntrances.Count == 0)
            throw new ArgumentException(
               "A shared-leaf prompt is only for a leaf that other entrances use.", nameof(otherEntrances));

         // Quote the leaf's mark (Description). An unmarked leaf reads as a plain
         // noun with no quotes.
         string name = string.IsNullOrWhiteSpace(leafDescription)
            ? "this door leaf"
            : "\"" + leafDescription + "\"";

         // The count drives singular and plural wording. With one entrance the update button reads
         // "Update the shared leaf"; with 3 it reads "Update all 3 entrances".
         int count = otherEntrances.Count;
         string countWord = count == 1 ? "entrance" : "entrances";

         string details = FormatEntranceList(otherEntrances);

         // The same entrance list serves as the detail text for both choices.
         return new PromptModalRequest(
            "This door leaf is shared",
            $"{name} is used by {count} other catalog {countWord}. " +
            "Saving a copy keeps those entrances as they are. Updating the leaf changes all of them.",
            "Save as copy",
            count == 1 ? "Entrance using this leaf" : "Entrances using this leaf",
            details,
            count == 1 ? "Update the shared leaf" : $"Update all {count} entrances",
            details,
            560,
            360,
            true,
            300,
            200,
            PathIconKind.Warning,
            default(PromptModalTone));
      }

      // ---------- impact assembly ----------

      /// <summary>
      /// The other catalog entrances that use the given leaf, excluding the entrance
      /// currently being edited.
      /// </summary>
      public static IReadOnlyList<Entrance> OtherEntrancesUsingLeaf(
         IEnumerable<Entrance> catalogEntrances, string leafId, string currentEntranceId)
      {
         // An empty leaf id matches nothing, so entrances with no leaf never count as sharing one.
         if (string.IsNullOrEmpty(leafId)) return Array.Empty<Entrance>();

         // Matches either leaf slot. The edited entrance is excluded by Id, so the result is empty
         // when only it uses the leaf.
         return catalogEntrances
            .Where(e => e.DoorLeaf1Id == leafId || e.DoorLeaf2Id == leafId)
            .Where(e => e.Id != currentEntranceId)
            .ToList();
      }

      // ---------- text formatting ----------

      /// <summary>
      /// Plain-text list of up to <see cref="ListedItemLimit"/> entrance descriptions,
      /// overflow appended as "+N more."
      /// </summary>
      public static string FormatEntranceList(IReadOnlyList<Entrance> entrances)
      {
         IEnumerable<string> lines = entrances
            .Take(ListedItemLimit)
            .Select(DescribeEntrance);

         string body = string.Join(Environment.NewLine, lines);
         // With 8 entrances the list shows 5 lines, then "+3 more.". With 5 or fewer there is no
         // overflow line.
         int overflow = entrances.Count - ListedItemLimit;
         if (overflow > 0)
            body += $"{Environment.NewLine}+{overflow} more.";
         return body;
      }

      private static string DescribeEntrance(Entrance entrance)
      {
         // Prefer the Description (user label); fall back to Id for orphan rows.
         if (!string.IsNullOrWhiteSpace(entrance.Description)) return entrance.Description;
         if (!string.IsNullOrEmpty(entrance.Id)) return "Entrance " + entrance.Id;
         return "(untitled entrance)";
      }
   }
}
