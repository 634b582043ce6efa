/*
 * Wraps a Telerik RadGridView to track uncommitted edits in the current row and re-raise its
 * validation and selection events as its own. Each cell change records that column's pre-edit
 * value in InitialValues, which is emptied whenever the current row changes. When a RowValidating
 * subscriber cancels, the grid's Tag becomes "RowNotValidated", and Escape outside an editor then
 * writes the recorded values back. Spin editors lose their buttons, arrow keys and wheel, and Up
 * or Down moves to the neighbouring row instead. Attach must be called before any of this runs.
 */
using System;
using System.Collections.Generic;

#region

using System.Windows.Forms;
using Telerik.WinControls.UI;

#endregion

namespace FendeVio.UI.Utilities
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class RadGridViewHelper
    {
        private RadGridView radGridView1;

        /// <summary>
        /// Maps a column index to the value that cell held before the row's first change to it.
        /// </summary>
        internal Dictionary<int, object> InitialValues { get; set; } = new Dictionary<int, object>();

        /// <summary>
        /// True while at least one column of the current row differs from its recorded original.
        /// </summary>
        public bool RowHasChanges
        {
            get { return InitialValues != null && InitialValues.Count > 0; }
        }

        public event CellValidatingEventHandler CellValidating;

        public event RowValidatingEventHandler RowValidating;

        public event RowValidatedEventHandler RowUpdated;

        public event GridViewRowEventHandler NewRowAdded;

        public event CurrentRowChangedEventHandler SelectedItemChanged;

        public void Attach(RadGridView radGridView)
        {
            radGridView1 = radGridView;

            radGridView1.CurrentRowChanged += RadGridView1_CurrentRowChanged;
            radGridView1.CellValidating += RadGridView1_CellValidating;
            radGridView1.PreviewKeyDown += RadGridView1_PreviewKeyDown;
            radGridView1.RowValidating += RadGridView1_RowValidating;
            radGridView1.RowValidated += RadGridView1_RowValidated;
            radGridView1.CellEditorInitialized += RadGridView1_CellEditorInitialized;
        }

        private void RadGridView1_CellEditorInitialized(object sender, GridViewCellEventArgs e)
        {
            if (radGridView1.ActiveEditor is GridSpinEditor spinEditor)
            {
                DisableUpDownIncrementFeature(spinEditor);
            }
        }

        private void DisableUpDownIncrementFeature(GridSpinEditor spinEditor)
        {
            var editorElement = (RadSpinEditorElement)spinEditor.EditorElement;
            editorElement.ShowUpDownButtons = false;
            editorElement.InterceptArrowKeys = false;
            editorElement.EnableMouseWheel = false;

            HandleArrowEventsForChangeRowBehavior(editorElement);
        }

        private void HandleArrowEventsForChangeRowBehavior(RadSpinEditorElement editorElement)
        {
            // Removing before adding keeps a single handler per editor element even when the
            // editor is initialized again.
            editorElement.KeyDown -= spinEditorElement_HandleArrowUpAndDown;
            editorElement.KeyDown += spinEditorElement_HandleArrowUpAndDown;
        }

        private void spinEditorElement_HandleArrowUpAndDown(object sender, KeyEventArgs e)
        {
            // KeyData must equal the bare key, so Shift+Up or Ctrl+Down do nothing here.
            if (e.KeyData == Keys.Up)
            {
                radGridView1.GridNavigator.SelectPreviousRow(1);
            }

            if (e.KeyData == Keys.Down)
            {
                radGridView1.GridNavigator.SelectNextRow(1);
            }
        }

        private void RadGridView1_CurrentRowChanged(object sender, CurrentRowChangedEventArgs e)
        {
            try
            {
                // A fresh dictionary per row, including rows without a bound item.
                InitialValues = new Dictionary<int, object>();
                // SelectedItemChanged is raised only for rows bound to a data item; any exception
                // is shown in a message box.
                if (e.CurrentRow != null && e.CurrentRow.DataBoundItem != null)
                {
                    OnSelectedItemChanged(e);
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        protected void OnSelectedItemChanged(CurrentRowChangedEventArgs e)
        {
            SelectedItemChanged?.Invoke(this, e);
        }

        private void RadGridView1_CellValidating(object sender, CellValidatingEventArgs e)
        {
            // Edits that leave the value unchanged, including null to null, are ignored and not
            // forwarded.
            if ((e.OldValue == null && e.Value == null) || (e.OldValue != null && e.OldValue.Equals(e.Value)))
            {
                return;
            }

            if (radGridView1.CurrentCell != null)
            {
                var columnIndex = e.ColumnIndex;
                var value = e.OldValue;

                // The first change stores the pre-edit value, and a later change back to that
                // value removes the entry. For example, 5 to 7 stores {col: 5}, and then 7 to 5
                // matches 5 and clears it, so RowHasChanges turns false if no other column
                // changed.
                if (!InitialValues.ContainsKey(columnIndex))
                {
                    InitialValues.Add(columnIndex, value);
                }
                else
                {
                    if ((InitialValues[columnIndex] == null && e.Value == null) ||
                        InitialValues[columnIndex] != null && InitialValues[columnIndex].Equals(e.Value))
                    {
                        InitialValues.Remove(columnIndex);
                    }
                }
            }
            // Forwarded after the bookkeeping, even when no cell is current.
            OnCellValidating(e);
        }

        private void RadGridView1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            try
            {
                if ((radGridView1.CurrentRow is GridViewDataRowInfo) && e.KeyData == Keys.Escape)
                {
                    var rowData = (GridViewDataRowInfo)radGridView1.CurrentRow;
                    // Restores only when no editor is open and the last row validation was
                    // cancelled; InitialValues itself is left as it is.
                    if (radGridView1.ActiveEditor == null && (string)radGridView1.Tag == "RowNotValidated")
                    {
                        foreach (KeyValuePair<int, object> changes in InitialValues)
                        {
                            rowData.Cells[changes.Key].Value = changes.Value;
                        }
                        rowData.ErrorText = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        private void RadGridView1_RowValidating(object sender, RowValidatingEventArgs e)
        {
            // Cleared first so error text from an earlier failed attempt does not remain once
            // validation passes.
            e.Row.ErrorText = string.Empty;

            if (e.Row is GridViewDataRowInfo)
            {
                OnValidating(e);

                if (e.Cancel)
                {
                    // This flag on Tag is what lets Escape in PreviewKeyDown roll the row back.
                    radGridView1.Tag = "RowNotValidated";
                    return;
                }

                radGridView1.Tag = null;
            }
        }

        private void RadGridView1_RowValidated(object sender, RowValidatedEventArgs e)
        {
            // Once validation has finished, Escape no longer restores values.
            radGridView1.Tag = null;

            // RowUpdated is raised only for rows with a bound item; RowIsNotNew treats a row with
            // a null DataBoundItem as new.
            if (e.Row != null && RowIsNotNew(e.Row))
            {
                OnRowValidated(e);
            }
        }

        private static bool RowIsNotNew(GridViewRowInfo row)
        {
            return row.DataBoundItem != null;
        }

        protected void OnCellValidating(CellValidatingEventArgs e)
        {
            CellValidating?.Invoke(this, e);
        }

        protected void OnValidating(RowValidatingEventArgs e)
        {
            RowValidating?.Invoke(this, e);
        }

        protected void OnRowValidated(RowValidatedEventArgs e)
        {
            RowUpdated?.Invoke(this, e);
        }

        private void HandleError(Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }
}
