/*
 * Carries the id of the job whose attributes XAttributesViewModel.Activate loads.
 */
namespace FendeVio.App.Views.ShopDrawings
{
    public class XAttributesNavigationContext
    {
        public XAttributesNavigationContext(int jobId)
        {
            JobId = jobId;
        }

        public int JobId { get; }
    }
}
