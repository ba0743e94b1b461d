 using System;
using System.Configuration;

namespace SELDELOR.Genie.Sync
{
    /// <summary>
    /// console application for media sync
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            //read configuration variable for interval

            int intervalAssets = int.Parse(ConfigurationManager.AppSettings["IntervalAssets"]);

            //call the media sync engine
            var engine = new MediaSync.Engine { UseJsonData = false, IntervalAssets = intervalAssets };

            engine.Initialize();

            // If initialization fails, exit without syncing so the stored last sync date is left
            // unchanged.
            if (!engine.IsInitialized) return;

            engine.SyncAssets();

            engine.SyncMedia();

            // Reached only after both syncs return without throwing; DateTime.Now records local
            // time, not UTC.
            engine.UpdateSyncDate(DateTime.Now);

        }
    }
}
