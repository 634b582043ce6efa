/*
 * Two layout choices: one drawing per page, or several.
 */
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.App.Views.ShopDrawings
{
    public enum DrawingDistribution
    {
        OnePerPage,
        MultiplePerPage
    }
}
