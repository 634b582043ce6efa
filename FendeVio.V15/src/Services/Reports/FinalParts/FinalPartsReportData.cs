/*
 * Bundles the user, company, vendor, job name, finish name, a price-by-unit flag and the line
 * items that a final parts report reads, exposed to COM through a dual interface.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services.Reports.FinalParts
{
 [ComVisible(true)]
 [Guid("58875f55-dc6e-4731-bfa9-3a063790afcc")]
 [ClassInterface(ClassInterfaceType.AutoDual)]
 public class FinalPartsReportData
 {
  public User User {get;set;}
  public Company Company {get;set;}
  public Vendor Vendor {get;set;}
  public string JobName{get;set;}
  public string FinishName {get;set;}
  public bool PriceByUnit {get;set;}
  public FinalPartsReportItems LineItems {get;set;} 
 }
}
