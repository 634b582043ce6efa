/*
 * One priced row of the lineal report. Total is computed from price, quantity and multiplier. The
 * source table, finish and job name can only be set from inside the assembly.
 */
using System;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services.Reports.LinealReport
{
 [ComVisible(true)]
 [Guid("56b6378e-65cb-4efe-bae1-7c840d9261f2")]
 public class LinealReportLineItem
 {
  public int PartId { get; set; } //The part this price list item belongs to
  public string PartNumber { get; set; }
  public string Description { get; set; }
  public string PartType { get; set; }
  public decimal PricePerUnit { get; set; } //Price in a given finish
  public double Multiplier { get; set; }
  public double StockLength { get; set; }
  public int Quantity { get; set; }

  public decimal Total
  {
   // Rounds the product to two decimal places, so 1.333 × 3 × 1 = 3.999 gives 4.00.
   get { return Math.Round(PricePerUnit * Quantity * (decimal)Multiplier, 2); }
  }

  public string FromTable { get; internal set; }
  public string Finish { get; internal set; }
  public string JobName { get; internal set; }
 }
}
