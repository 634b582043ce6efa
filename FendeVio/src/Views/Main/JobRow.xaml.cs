/*
 * Declares an internal row class with no members besides a constructor.
 */
namespace FendeVio.App.Views.Main;

internal class JobRow
{
    public JobRow()
    {
    }
}
