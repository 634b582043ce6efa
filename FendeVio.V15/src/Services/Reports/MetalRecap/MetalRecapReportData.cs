/*
 * Carries the header values and metal recap rows for one job's report, exposed to COM as a data
 * object.
 */
using System;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services.Reports.MetalRecap
{
 [ComVisible(true)]
 [Guid("43319861-03bd-47a1-91b5-e8e220353679")]
 public class MetalRecapReportData
 {
  public User User {get;set;}
  public Company Company {get;set;}
  public Vendor Vendor {get;set;}
  public string JobName{get;set;}
  public string FinishName {get;set;}
  public MetalRecapLineItems LineItems {get;set;}
 }
}
