/*
 * A labor type name paired with its decimal rate.
 */
using System;

namespace FendeVio.CommonModels;

public class Labor
{
    public string Type { get; set; }

    public decimal Rate { get; set; }
}
