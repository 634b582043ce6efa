using ADODB;
using System;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// COM-visible contract for cover page data, keyed by job id.
    /// </summary>
    [ComVisible(true)]
    [Guid("9e825c29-c498-4645-94d8-bfaadfff6b67")]
    public interface ICoverPageService
    {
        Connection Connection { get; set; }
        CoverPageData FindOne(int jobId);

        /// <summary>
        /// Updates CoverPageData record in database if it exists
        /// </summary>
        /// <param name="data"></param>
        void Update(CoverPageData data);

        void Insert(CoverPageData coverPageData);
    }
}
