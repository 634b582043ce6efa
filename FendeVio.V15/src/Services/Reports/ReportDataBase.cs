/*
 * Abstract base for report data. It holds the User, Company, Vendor and Job entities as settable
 * properties that stay null until assigned.
 */
using System.Windows;
using log4net;
using FendeVio.Utilities;
using FendeVio.Data.Services;
using FendeVio.Entities;

namespace FendeVio.Services.Reports
{
    public abstract class ReportDataBase
    {
        public User User { get; set; }
        public Company Company { get; set; }
        public Vendor Vendor { get; set; }
        public Job Job { get; set; }
    }
}
