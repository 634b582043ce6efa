/*
 * Carries the header values and the lineal report rows for one job's lineal report, exposed to COM
 * as a data object.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services.Reports.LinealReport
{
 [ComVisible(true)]
 [Guid("48B4122C-E666-4C97-B8BA-429C259429C2")]
 public class LinealReportData
 {
  public User User {get;set;}
  public Company Company {get;set;}
  public Vendor Vendor {get;set;}
  public string JobName{get;set;}
  public string FinishName {get;set;}
  public LinealReportLineItems LineItems {get;set;} 
 }
}
