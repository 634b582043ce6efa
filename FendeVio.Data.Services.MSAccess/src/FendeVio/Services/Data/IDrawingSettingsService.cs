/*
 * Exposes to COM the storage of DrawingSettings per user id, through an ADO connection the caller
 * sets, plus creation of the table behind it.
 */
using System.Runtime.InteropServices;
using ADODB;

namespace FendeVio.Services.Data
{
    /// <summary>
    /// The fixed Guid is the interface id that registered COM clients bind to, so changing it
    /// breaks those clients.
    /// </summary>
    [ComVisible(true)]
    [Guid("813564d2-2573-4ebd-8861-093b31d1b549")]
    public interface IDrawingSettingsService
    {
        Connection Connection { get; set; }
        DrawingSettings FindByUserId(int userId);
        /// <summary>
        /// Insert and Update both key the settings by the separate userId argument, not by anything
        /// inside DrawingSettings.
        /// </summary>
        void Insert(int userId, DrawingSettings drawingSettings);
        void Update(int userId, DrawingSettings drawingSettings);
        void CreateTable();
    }
}
