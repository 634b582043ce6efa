/*
 * Code-behind for a control that filters and orders a title-block attribute list. When the control
 * loads, it gives the list view of the TitleBlockFilteredAttributes resource a comparer built from
 * a fixed anchor set. The filter accepts only CoverPageAttributeViewModel items flagged as
 * title-block attributes, and drops sheet number and total sheets.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;
using FendeVio.UI.Main.UI.CoverPage;

namespace FendeVio.Modules.Main.UI.ShopDrawings;

/// <summary>
/// Interaction logic for JobAttributesView.xaml
/// </summary>
public partial class JobAttributesView : UserControl
{
    public JobAttributesView()
    {
        InitializeComponent();
        Loaded += JobAttributesView_Loaded;
    }

    private void JobAttributesView_Loaded(object sender, RoutedEventArgs e)
    {
        LoadSorts();
    }
    /// <summary>
    /// Anchor names handed to the comparer; the set uses the default case-sensitive string
    /// comparison.
    /// </summary>
    static readonly HashSet<string> VisibleAnchors = new()
    {
        "JOB NAME","JOBNAME",
        "JOB NUMBER","JOBNUMBER",
        "DRAWN BY","ESTIMATOR",
        "DATE","CURRENTDATE",
        "VENDOR NAME",
        "FRAME SCHEDULE",
        "DOOR SCHEDULE",
        "GLASS SCHEDULE"
    };
    void LoadSorts()
    {
        // Sorting is skipped when the resource is missing or its view is not a ListCollectionView.
        if (Resources["TitleBlockFilteredAttributes"] is CollectionViewSource cvs &&
            cvs.View is ListCollectionView lcv)
        {
            lcv.CustomSort = new AnchorOrderThenByAlphabeticalOrderComparer(VisibleAnchors);
        }
    }

    private void RadGridView_CellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
    {

    }

    private void TitleBlock_FilteredAttributes_Filter(object sender, FilterEventArgs e)
    {
        if (e.Item is CoverPageAttributeViewModel dd)
        {
            // These two anchors are rejected even when they are flagged as title-block attributes.
            if (dd.BaseAnchor == "SHEET NUMBER" || dd.BaseAnchor == "TOTAL SHEETS")
            {
                e.Accepted = false;
                return;
            }
            e.Accepted = dd.IsTitleBlockAttribute;
        }
        else
        {
            e.Accepted = false;
        }

    }
}
