/*
 * Wraps one CenterLine model as an editable grid row. Setters write through to the model, raise
 * change notification and validate. The IDataErrorInfo indexer reports whether Position fits
 * between the verticals and panels around the row's vertical. Validation finds the nearest fixed
 * vertical on each side of that vertical and totals the profile widths and fixed panel widths in
 * each span. It then checks that each side keeps a flexible panel and non-negative leftover width.
 * Rows marked not in the drawing are never checked.
 */
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Metadata;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    public class CenterLineDataRow : Prism.Mvvm.ValidatableBindableBase, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Door jambs are removed from Verticals here, so list indexes can differ from
        /// VerticalNumber values, while Panels is kept whole and indexed by vertical number.
        /// </summary>
        public CenterLineDataRow(CenterLine model, List<MetaVertical> verticals, List<MetaPanel> panels)
        {
            this.Model = model;
            this.Verticals = verticals.Where((x) => { return !x.IsDoorJamb; }).ToList();
            this.Panels = panels;
        }
        public CenterLine Model { get; }
        public List<MetaVertical> Verticals { get; set; }
        public List<MetaPanel> Panels { get; set; }

        public bool IsNotInDrawing
        {
            get => Model.IsNotInDrawing;
            set
            {
                // The model is written before validating because ValidateCenterLinePosition reads
                // the model's values, not the incoming argument.
                Model.IsNotInDrawing = value;
                RaisePropertyChanged(nameof(IsNotInDrawing));
                this.ValidateProperty(nameof(IsNotInDrawing), value);
            }
        }

        public int VerticalNumber
        {
            get => Model.VerticalNumber;
            set
            {
                Model.VerticalNumber = value;
                RaisePropertyChanged(nameof(VerticalNumber));
                this.ValidateProperty(nameof(VerticalNumber), value);
            }
        }

        public double Position
        {
            get => Model.Position;
            set
            {
                Model.Position = value;
                RaisePropertyChanged(nameof(Position));
                this.ValidateProperty(nameof(Position), value);
            }
        }

        public double OriginalPosition
        {
            get => Model.OriginalPosition;
            set
            {
                Model.OriginalPosition = value;
                RaisePropertyChanged(nameof(OriginalPosition));
                this.ValidateProperty(nameof(OriginalPosition), value);
            }
        }

        /// <summary>
        /// Returns the first failing rule's message, or an empty string when the row passes or is
        /// not in the drawing. Rules run in this order: position range, a flexible panel on the
        /// left, a flexible panel on the right, a non-negative left remainder, then a non-negative
        /// right remainder.
        /// </summary>
        public string ValidateCenterLinePosition()
        {
            if (!IsNotInDrawing)
            {
                // The filter tests this row's VerticalNumber rather than x's, so it yields all of
                // Verticals when VerticalNumber ≤ Panels.Count + 1 and nothing otherwise; on
                // nothing, First() and Last() throw InvalidOperationException.
                var verticals = Verticals.Where((x) => { return VerticalNumber <= Panels.Count + 1 && !x.IsDoorJamb; });

                //Get filled panel width
                int leftCriticalVerticalIndex = 0;
                // Index math maps VerticalNumber to its position in Verticals. Panel n lies between
                // vertical numbers n - 1 and n, hence Panels[n - 1].
                int rightCriticalVerticalIndex = Verticals.FindIndex((x) => x.VerticalNumber == VerticalNumber);
                // The right boundary defaults to the last vertical and is used when no fixed
                // vertical lies to the right.
                int leftUnEquePanelCountEndIndex = Verticals.IndexOf(verticals.Last());
                // Walks left to the nearest fixed vertical; if there is none, the left boundary
                // stays at index 0.
                for (int i = rightCriticalVerticalIndex - 1; i >= 0; i--)
                {
                    if (Verticals[i].IsFixed)
                    {
                        leftCriticalVerticalIndex = i;
                        break;
                    }
                }
                double leftVerticalWidth = 0.0;
                // Boundary verticals count half their profile because spans run between their
                // centers: profiles 2, 3 and 2 at indexes 0 to 2 give 1 + 3 + 1 = 5.
                for (int i = leftCriticalVerticalIndex; i <= rightCriticalVerticalIndex; i++)
                {
                    var vert = Verticals[i];

                    if (i != leftCriticalVerticalIndex && i != rightCriticalVerticalIndex)
                    {
                        leftVerticalWidth += vert.Profile;
                    }
                    else
                    {
                        leftVerticalWidth += (vert.Profile / 2);
                    }
                }
                double fixedLeftPanelWidth = 0.0;
                int leftUnEquePanelCount = default;
                // For panels between the two boundary verticals, fixed-width ones add their Width
                // and the rest count as flexible.
                for (int i = Verticals[leftCriticalVerticalIndex].VerticalNumber + 1; i <= Verticals[rightCriticalVerticalIndex].VerticalNumber; i++)
                {
                    var panel = Panels[i - 1];
                    if (panel.IsFixedWidth)
                    {
                        fixedLeftPanelWidth += panel.Width;
                    }
                    else
                    {
                        leftUnEquePanelCount++;
                    }
                }

                //Get unfilled panel width
                for (int i = rightCriticalVerticalIndex + 1; i < Verticals.Count; i++)
                {
                    // The nearest fixed vertical to the right becomes the right boundary, and the
                    // right span is totaled the same way as the left.
                    if (Verticals[i].IsFixed)
                    {
                        leftUnEquePanelCountEndIndex = i;
                        break;
                    }
                }
                double rightVerticalWidth = 0.0;
                for (int i = rightCriticalVerticalIndex; i <= leftUnEquePanelCountEndIndex; i++)
                {
                    var vert = Verticals[i];

                    if (i != rightCriticalVerticalIndex && i != leftUnEquePanelCountEndIndex)
                    {
                        rightVerticalWidth += vert.Profile;
                    }
                    else
                    {
                        rightVerticalWidth += (vert.Profile / 2);
                    }
                }
                double fixedRightPanelWidth = 0.0;
                int rightUnEquePanelCount = default;
                for (int i = Verticals[rightCriticalVerticalIndex].VerticalNumber + 1; i <= Verticals[leftUnEquePanelCountEndIndex].VerticalNumber; i++)
                {
                    var panel = Panels[i - 1];
                    if (panel.IsFixedWidth)
                    {
                        fixedRightPanelWidth += panel.Width;
                    }
                    else
                    {
                        rightUnEquePanelCount++;
                    }
                }

                //Calculate current unfilled and filled panel total area
                double criticalStartX = Verticals[leftCriticalVerticalIndex].CenterX;
                double currentCenterLineX = Model.Position;
                double criticalEndX = Verticals[leftUnEquePanelCountEndIndex].CenterX;
                // Example: left boundary center 0, Position 100, left profile total 5 and fixed
                // panels 30 give 100 − 0 − 5 − 30 = 65 for the flexible panels. A negative result
                // means the fixed parts alone overflow the span.
                double leftUnfilledWidth = currentCenterLineX - criticalStartX;
                double rightUnfilledWidth = criticalEndX - currentCenterLineX;
                double remainingLeftPanelWidth = leftUnfilledWidth - leftVerticalWidth - fixedLeftPanelWidth;
                double remainingRightPanelWidth = rightUnfilledWidth - rightVerticalWidth - fixedRightPanelWidth;

                // The allowed range runs from the first vertical's center plus the left profile
                // total to the last vertical's center minus the right profile total.
                if (Model.Position < verticals.First().CenterX + leftVerticalWidth || Model.Position > (verticals.Last().CenterX - rightVerticalWidth))
                {
                    return $"Centerline position must be between {verticals.First().CenterX + leftVerticalWidth} and {verticals.Last().CenterX - rightVerticalWidth}";
                }
                if (leftUnEquePanelCount == 0)
                {
                    // The messages print Verticals list indexes, which can differ from vertical
                    // numbers once door jambs are removed.
                    return $"No flexible panels between verticals {leftCriticalVerticalIndex} and {rightCriticalVerticalIndex} to fill remaining width, try freeing up a panel, adjusting a centerline, or change the elevation width";
                }
                if (rightUnEquePanelCount == 0)
                {
                    return $"No flexible panels between verticals {rightCriticalVerticalIndex} and {leftUnEquePanelCountEndIndex} to fill remaining width, try freeing up a panel, adjusting a centerline, or change the elevation width";
                }
                if (remainingLeftPanelWidth < 0.0)
                {
                    return $"The total width of unequal panels, doors, and vertical profiles is too large to fit between verticals {leftCriticalVerticalIndex} and {rightCriticalVerticalIndex}.";
                }
                if (remainingRightPanelWidth < 0.0)
                {
                    return $"The total width of unequal panels, doors, and vertical profiles is too large to fit between verticals {rightCriticalVerticalIndex} and {leftUnEquePanelCountEndIndex}.";
                }
            }
            return string.Empty;
        }



        /// <summary>
        /// Only the Position column is validated; any other column, or a passing Position, clears
        /// Error and returns null.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == nameof(Position))
                {
                    string output = ValidateCenterLinePosition();
                    if (!string.IsNullOrEmpty(output))
                    {
                        _error = output;
                        return output;
                    }
                }
                _error = null;
                return null;
            }
        }

        private string _error;
        /// <summary>
        /// Holds the last message from the indexer, and the setter lets bound code overwrite it.
        /// </summary>
        public string Error
        {
            get => _error;
            set => _error = value;
        }
    }
}
