/*
 * Extends DataGrid for editing assembly parts. It creates ExtendedDataGridRow containers and swaps
 * the new-item placeholder row between a special new-row template and the row's default template.
 * When the user adds a row, it builds an AssemblyPartViewModel item. Each row's tooltip shows the
 * description of the Part in PartsForDescription whose PartNumber matches the row's view model;
 * the tooltip is set when the row loads and when its edit ends. After a new item is committed, the
 * placeholder gets the new-row template back and focus moves to the first cell of the added row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using FendeVio.Modules.Main.UI.FramingSystems;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.UI.Common.UI;

namespace FendeVio.Modules.Main.Controls
{
    public class ExtendedDataGrid : DataGrid
    {
        public static readonly DependencyProperty AssemblyTypeProperty =
            DependencyProperty.Register("AssemblyType", typeof(AssemblyType), typeof(ExtendedDataGrid), new PropertyMetadata(default(AssemblyType)));

        public static readonly DependencyProperty IsAssemblyProperty =
           DependencyProperty.Register("IsAssembly", typeof(bool), typeof(ExtendedDataGrid), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty PartsForDescriptionProperty =
            DependencyProperty.Register(nameof(PartsForDescription),
                typeof(IEnumerable<Part>),
                typeof(ExtendedDataGrid),
                new PropertyMetadata(null));

        public static readonly DependencyProperty IsMetricProperty =
          DependencyProperty.Register(nameof(IsMetric),
              typeof(bool),
              typeof(ExtendedDataGrid),
              new PropertyMetadata(false));

        public ExtendedDataGrid()
        {
        }

        public AssemblyType AssemblyType
        {
            get { return (AssemblyType)GetValue(AssemblyTypeProperty); }
            set { SetValue(AssemblyTypeProperty, value); }
        }

        public bool IsAssembly
        {
            get { return (bool)GetValue(IsAssemblyProperty); }
            set { SetValue(IsAssemblyProperty, value); }
        }

        public IEnumerable<Part> PartsForDescription
        {
            get { return (IEnumerable<Part>)GetValue(PartsForDescriptionProperty); }
            set { SetValue(PartsForDescriptionProperty, value); }
        }

        public bool IsMetric
        {
            get { return (bool)GetValue(IsMetricProperty); }
            set { SetValue(IsMetricProperty, value); }
        }

        /// <summary>
        /// Relies on GetContainerForItemOverride, so each row here is an ExtendedDataGridRow; the
        /// first template the row has is saved as its default before any swap.
        /// </summary>
        protected override void OnLoadingRow(DataGridRowEventArgs e)
        {
            ExtendedDataGridRow row = (ExtendedDataGridRow)e.Row;
            if (row.DefaultRowControlTemplate == null)
            {
                row.DefaultRowControlTemplate = e.Row.Template;
            }

            // The placeholder row for adding items is shown with the new-row template instead of
            // its cells; UpdateLayout applies the change immediately.
            if (row.Item == CollectionView.NewItemPlaceholder)
            {
                row.Template = row.NewRowControlTemplate;
                row.UpdateLayout();
            }

            if (row != null)
            {
                if (row.DataContext is AssemblyPartViewModel dataRow)
                {
                    // The tooltip is null, so none is shown, when PartsForDescription is null or
                    // no part has a matching PartNumber.
                    var description = PartsForDescription?.FirstOrDefault(x => x.PartNumber == dataRow.PartNumber)?.Description;
                    row.ToolTip = description;
                }
            }
        }

        protected override void OnUnloadingRow(DataGridRowEventArgs e)
        {
            ExtendedDataGridRow row = (ExtendedDataGridRow)e.Row;
            // Puts the default template back on a placeholder row as it unloads, so the container
            // does not keep the new-row template.
            if (e.Row.Item == CollectionView.NewItemPlaceholder
                    && e.Row.Template != row.DefaultRowControlTemplate)
            {
                e.Row.Template = row.DefaultRowControlTemplate;
            }
        }

        /// <summary>
        /// Runs when the grid starts a new row; the validation state of the IsAssembly binding
        /// reports whether building the item succeeded.
        /// </summary>
        protected override void OnAddingNewItem(AddingNewItemEventArgs e)
        {
            try
            {
                if (IsAssembly)
                {
                    // The new part takes the grid's AssemblyType and IsMetric values at the moment
                    // the row is added.
                    e.NewItem = new AssemblyPartViewModel(new AssemblyPart(AssemblyType), null!, IsMetric);
                };

                if (GetBindingExpression(IsAssemblyProperty) != null)
                {
                    Validation.ClearInvalid(GetBindingExpression(IsAssemblyProperty));
                }
            }
            catch (Exception)
            {
                // A failure while building the item is recorded as a validation error on the
                // IsAssembly binding rather than rethrown; if IsAssembly has no binding, nothing
                // is recorded.
                var rule = new DataErrorValidationRule();
                if (GetBindingExpression(IsAssemblyProperty) != null)
                {
                    ValidationError validationError = new ValidationError(rule, GetBindingExpression(IsAssemblyProperty));

                    validationError.ErrorContent = "This is not a valid input";
                    Validation.MarkInvalid(GetBindingExpression(IsAssemblyProperty), validationError);
                }
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ExtendedDataGridRow();
        }

        protected override void OnRowEditEnding(DataGridRowEditEndingEventArgs e)
        {
            // Assumes the default view of ItemsSource implements IEditableCollectionView;
            // IsAddingNew shows that the row whose edit is ending is the new item.
            if (((IEditableCollectionView)CollectionViewSource.GetDefaultView(ItemsSource)).IsAddingNew)
            {
                // Queues ResetNewItemTemplate at ApplicationIdle priority and waits for it, so it
                // runs after higher-priority work such as layout.
                Dispatcher.Invoke(new DispatcherOperationCallback(ResetNewItemTemplate), DispatcherPriority.ApplicationIdle, this);
            }

            if (e.Row is ExtendedDataGridRow row)
            {
                if (row.DataContext is AssemblyPartViewModel dataRow)
                {
                    var description = PartsForDescription?.FirstOrDefault(x => x.PartNumber == dataRow.PartNumber)?.Description;
                    row.ToolTip = description;
                }
            }
        }

        object ResetNewItemTemplate(object arg)
        {
            // The last item is the new-item placeholder. With four parts plus the placeholder, the
            // placeholder sits at index 4 and the part just added at index 3; the first cell of
            // that part gets focus below.
            var row = (ExtendedDataGridRow)DataGridHelper.GetRow(this, Items.Count - 1);
            if (row.Template != row.NewRowControlTemplate)
            {
                row.Template = row.NewRowControlTemplate;
                row.UpdateLayout();
            }

            var cell = DataGridHelper.GetCell(this, Items.Count - 2, 0);
            if (cell != null)
            {
                cell.Focus();
            }

            return null;
        }
    }
}
