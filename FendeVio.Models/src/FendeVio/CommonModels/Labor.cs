/*
 * Pairs an optional labor type name with a decimal rate.
 */
namespace FendeVio.CommonModels;

public class Labor 
{
    public string? Type { get; set; }
    public decimal Rate { get; set; }
}
