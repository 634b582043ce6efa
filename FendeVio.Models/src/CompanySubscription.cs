/*
 * CompanySubscription holds one subscription's billing period, status, quantity and its optional
 * trial and cancellation details. The constructor takes the required fields. DeepCopy is called by
 * Company.DeepCopy and rebuilds the object from its own values.
 */
namespace FendeVio.Models;

public class CompanySubscription
{
    /// <summary>
    /// Interval comes before Status in the parameter list, unlike the property order, and DeepCopy
    /// passes its arguments in this same order.
    /// </summary>
    public CompanySubscription(
        string stripeId,
        string productId,
        string interval,
        string status,
        long quantity,
        DateTime periodStart,
        DateTime periodEnd)
    {
        StripeId = stripeId;
        Status = status;
        ProductId = productId;
        Interval = interval;
        Quantity = quantity;
        PeriodStart = periodStart;
        PeriodEnd = periodEnd;
    }

    public string StripeId { get; set; }

    public string ProductId { get; set; }

    public DateTime PeriodStart { get; set; }

    public DateTime PeriodEnd { get; set; }

    public string Status { get; set; }

    /// <summary>
    /// The trial and cancellation dates are null when they don't apply.
    /// </summary>
    public DateTime? TrialStart { get; set; }

    public DateTime? TrialEnd { get; set; }

    public string Interval { get; set; }

    public long Quantity { get; set; }

    public DateTime? CancelAt { get; set; }

    public DateTime? CanceledAt { get; set; }

    public bool CancelAtPeriodEnd { get; set; }

    public bool AdminExtendedSubscription { get; set; }

    internal CompanySubscription DeepCopy()
    {
        // The optional fields are not constructor parameters, so they are copied in the
        // initializer. Any new property must be added here or it is lost in copies.
        return new CompanySubscription(StripeId, ProductId, Interval, Status, Quantity, PeriodStart, PeriodEnd)
        {
            TrialStart = TrialStart,
            TrialEnd = TrialEnd,
            CancelAt = CancelAt,
            CanceledAt = CanceledAt,
            CancelAtPeriodEnd = CancelAtPeriodEnd,
            AdminExtendedSubscription = AdminExtendedSubscription
        };
    }
}
