using System.Windows;
using System.Windows.Controls;

namespace ValvoTec.Controls
{
    /// <summary>What a click does to the selection and the keyboard focus.</summary>
    public enum TreeListViewSelectionUpdateAction
    {
        Select,
        SelectAndKeepFocus
    }

    /// <summary>
    /// A list of rows (the job explorer's jobs and their elevation tables) with multiple selection;
    /// dragging rows is left to an <see cref="ITreeListViewDragDropBehavior"/>.
    /// </summary>
    public class TreeListView : ListBox
    {
        public TreeListView()
        {
            SelectionMode = SelectionMode.Extended;
        }

        /// <summary>Whether the rows take part in selection.</summary>
        public bool IsSelectionEnabled { get; set; } = true;

        public Visibility HeaderVisibility { get; set; }

        /// <summary>Hides the check box rows show for selection.</summary>
        public bool hideSelectionCheckbox { get; set; }

        public TreeListViewSelectionUpdateAction SelectionUpdateAction { get; set; }

        public bool CanUserDragItems { get; set; }

        /// <summary>Rows may be dropped on the list (it accepts drops).</summary>
        public bool CanUserDropItems
        {
            get => AllowDrop;
            set => AllowDrop = value;
        }

        /// <summary>Shown between two rows while a row is dragged over them.</summary>
        public DataTemplate DragBetweenItemsFeedbackTemplate { get; set; }

        protected override DependencyObject GetContainerForItemOverride() => new TreeListViewItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TreeListViewItem;
    }

    /// <summary>One row of a <see cref="TreeListView"/>.</summary>
    public class TreeListViewItem : ListBoxItem
    {
    }

    /// <summary>Drag and drop of rows, attached to one list at a time.</summary>
    public interface ITreeListViewDragDropBehavior
    {
        void Attach(TreeListView treeListView);

        void Detach();
    }
}
