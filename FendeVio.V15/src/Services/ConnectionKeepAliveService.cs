/*
 * Every five minutes while started, runs a cheap one-row query on each of two ADODB connections so
 * they are exercised regularly. A DispatcherTimer raises the tick handler, which probes the vendor
 * connection and then the master connection. Each probe skips a connection that is null or not
 * open, picks its query by whether the connection is the master one, and logs success or the
 * caught exception without rethrowing. Start and Stop only toggle the timer, and repeated calls to
 * either have no further effect.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using ADODB;
using log4net;

namespace FendeVio.Services
{
    [Guid("DF7895CC-541D-42BC-A9EA-F85E96A032DE")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ConnectionKeepAliveService : IConnectionKeepAliveService
    {
        private readonly DispatcherTimer dispatcherTimer;
        private readonly ILog logger;

        public Connection VendorConnection { get; set; }
        public Connection MasterConnection { get; set; }

        public ConnectionKeepAliveService()
        {
            logger = LogManager.GetLogger("ConnectionKeepAliveService");
            dispatcherTimer = new DispatcherTimer();
            // TimeSpan(0, 5, 0) is hours, minutes, seconds, so the timer fires every five minutes.
            dispatcherTimer.Interval = new TimeSpan(0, 5, 0);
            dispatcherTimer.Tick += SendKeepAliveQuery;
        }

        private void SendKeepAliveQuery(object sender, EventArgs e)
        {
            SendKeepAliveQuery(VendorConnection);
            SendKeepAliveQuery(MasterConnection);
        }

        /// <summary>
        /// Each probe catches its own exceptions, so a failure on the vendor connection neither
        /// skips the master probe nor escapes into the timer's Tick event.
        /// </summary>
        private void SendKeepAliveQuery(Connection connection)
        {
            try
            {
                if (connection == null)
                {
                    logger.Debug($"[Keep Alive] Connection has not been set.");
                    return;
                }

                // ADODB reports State as an int, so the enum value is cast before comparing; a
                // connection that is opening or executing also counts as not open here.
                if (connection.State != (int)ObjectStateEnum.adStateOpen)
                {
                    logger.Debug($"[Keep Alive] Connection is set but has been closed. ({connection.Properties["Data Source"].Value})");
                    return;
                }

                Recordset dummyRst;
                object dummyRaffected;

                // This is a reference comparison: only the object held in MasterConnection gets
                // the Users query, and any other connection gets the VendorInfo query.
                if (connection == MasterConnection)
                {
                    dummyRst = connection.Execute($"SELECT TOP 1 [UserID] FROM [Users]", out dummyRaffected);
                }
                else
                {
                    dummyRst = connection.Execute($"SELECT TOP 1 [sVendorName] FROM [VendorInfo]", out dummyRaffected);
                }
                logger.Debug($"[Keep Alive] Successful. ({connection.Properties["Data Source Name"].Value})");
                // The one-row recordset is only needed to make the round trip, so it is closed
                // right after the success is logged.
                dummyRst.Close();
            }
            catch (Exception ex)
            {
                logger.Error("[Keep Alive] Error while running keep-alive query.", ex);
            }
        }

        public void Start()
        {
            if (!dispatcherTimer.IsEnabled)
            {
                dispatcherTimer.Start();
            }
        }

        public void Stop()
        {
            if (dispatcherTimer.IsEnabled)
            {
                dispatcherTimer.Stop();
            }
        }
    }
}
