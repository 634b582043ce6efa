/*
 * Wraps a SpliceCommand as a display row, copying its fields at construction and exposing text for
 * the splice location and the selection. Which fields are copied depends on the command:
 * non-AllPanel commands that don't use a position bring relative locations, and all others bring a
 * single splice position. SpliceLocationText and SelectionText branch on Type and UsePosition at
 * read time. If those are changed after construction, a getter can reach RelativeLocations while
 * it is still null, which is why that case returns "(Error)".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FendeVio.Models;
using FendeVio.Models.Commands;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs.Splice {
    public class SpliceCommandListItem {

        /// <summary>
        /// Cache for SpliceLocationText. It is set only on the relative-location path and never
        /// cleared, so later edits to RelativeLocations do not change the returned text.
        /// </summary>
        string _spliceLocationText = null;

        public SpliceCommandListItem(SpliceCommand cmd) {
            Id = cmd.Id;
            // ToList makes a separate list, so edits to this item's Selection leave the command's
            // collection alone.
            Selection = cmd.Selection.ToList();

            if (cmd.Type != SpliceType.AllPanel && cmd.UsePosition == false) {
                // A new array is built so the row does not share the command's array.
                RelativeLocations = new RelativeLocation[cmd.RelativeLocations.Length];
                for(int i=0;i< cmd.RelativeLocations.Length;i++) {
                    RelativeLocation l = cmd.RelativeLocations[i];
                    // A with-expression with no changes yields a shallow copy of each location.
                    RelativeLocations[i] = l with { };
                }
            } else {
                SplicePosition = cmd.SplicePosition;
            }

            UsePosition = cmd.UsePosition;
            Type = cmd.Type;
            IsAutomaticallyGenerated = cmd.IsAutomaticallyGenerated;
        }

        public string Id { get; set; }
        public SpliceType Type { get; set; }
        public List<int> Selection { get; set; }
        public RelativeLocation[] RelativeLocations { get; set; }
        public bool UsePosition { get; set; }
        public double SplicePosition { get; set; }

        public bool IsAutomaticallyGenerated { get; set; }

        public string SpliceLocationText { 
            get {
                //short circuit if we've already done this math before
                if (_spliceLocationText != null) {
                    return _spliceLocationText;
                }

                if (Type != SpliceType.AllPanel && UsePosition == false) {
                    if (RelativeLocations == null) {
                        return "(Error)";
                    }

                    StringBuilder sb = new StringBuilder();
                    foreach (var location in RelativeLocations) {
                        sb.AppendLine(location.ToString());
                    }
                    _spliceLocationText = sb.ToString().TrimEnd();
                    return _spliceLocationText;
                } else {
                    // The position path is not cached and is formatted with the current culture,
                    // so 12.5 may show as "12,5".
                    return SplicePosition.ToString();
                }
            }
        }

        public string SelectionText { 
            get { 
                return CreateSelectionText(Selection);
            } 
        }

        /// <summary>
        /// Builds the selection text by type. AllPanel and the final fallback branch treat a -1
        /// entry as "everything" and otherwise join the numbers with commas, so [1,3,4] gives
        /// "1,3,4". Receptor and SillHead map 0 and 1 to names and skip other values, so [1,0,7]
        /// gives "Head Receptor, Sill Receptor" for Receptor.
        /// </summary>
        private string CreateSelectionText(List<int> ints) {
            StringBuilder selectedText = new StringBuilder();

            if (Type == SpliceType.AllPanel) {
                if (ints.Contains(-1)) {
                    selectedText.Append("All");
                } else {
                    foreach (var s in ints) {
                        selectedText.Append(s.ToString());
                        selectedText.Append(",");
                    }
                    // Removes the trailing comma, if any.
                    if (selectedText.Length > 0) {
                        selectedText.Remove(selectedText.Length - 1, 1);
                    }
                }
            } else if (Type == SpliceType.Receptor) {
                foreach (var s in ints) {
                    switch (s) {
                        case 0:
                            selectedText.Append("Sill Receptor");
                            selectedText.Append(", ");
                            break;
                        case 1:
                            selectedText.Append("Head Receptor");
                            selectedText.Append(", ");
                            break;
                        default:
                            break;
                    }
                }
                // Removes the final ", ", if any.
                if (selectedText.Length > 0) {
                    selectedText.Remove(selectedText.Length - 2, 2);
                }
            } else if (Type == SpliceType.SillHead) {
                foreach (var s in ints) {
                    switch (s) {
                        case 0:
                            selectedText.Append("Sill");
                            selectedText.Append(", ");
                            break;
                        case 1:
                            selectedText.Append("Head");
                            selectedText.Append(", ");
                            break;
                        default:
                            break;
                    }
                }
                // The two-character trim removes the ", " appended after the last name. If the
                // list holds no 0 or 1, nothing was appended and the text stays empty.
                if (selectedText.Length > 0) {
                    selectedText.Remove(selectedText.Length - 2, 2);
                }
            } else {
                // Every type other than AllPanel, Receptor and SillHead falls through to this
                // branch.
                if (ints.Contains(-1)) {
                    selectedText.Append("All Rows");
                } else {
                    foreach (var s in ints) {
                        selectedText.Append(s.ToString());
                        selectedText.Append(",");
                    }
                }

                // The length check keeps an empty selection from throwing here.
                if (selectedText.Length > 0) {
                    selectedText.Remove(selectedText.Length - 1, 1);
                }
            }

            return selectedText.ToString();
        }
    }
}
