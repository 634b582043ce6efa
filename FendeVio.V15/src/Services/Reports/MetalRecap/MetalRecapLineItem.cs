/*
 * One row of the metal recap report: a part's cut length and its display text, how many cuts are
 * needed, and the stock length and number of stocks they come from.
 */
using System;
using System.Runtime.InteropServices;

namespace FendeVio.Services.Reports.MetalRecap
{
 [ComVisible(true)]
 [Guid("ED348F71-85D0-4442-8571-162F09002F8B")]
 public class MetalRecapLineItem
 {
  public int PartId {get;set;}
  public string PartNumber {get;set;}
  public string Description {get;set;}
  public string LengthString {get;set;}
  public double Length {get;set;}
  public int Quantity {get;set;}
  public float StockLength {get;set;}
  public int StockQuantity {get;set;}
 }
}
