/*
 * Writes a message to a Windows event log chosen by a SystemEventLogType value. WriteEntry maps
 * the type to a log name through EventLogLiteral. Initialize then derives a source name and
 * registers the source if needed. The entry is written only when that setup left the EventLog with
 * a source.
 */
using System;
using System.Diagnostics;
using System.Security;

namespace SELDELOR.Genie.SystemEventLogging
{
    public static class SystemEventLogger
    {
        #region Constants

        /// <summary>
        /// Each log name doubles as the base of its source name once whitespace is removed, so
        /// "Genie Token Service" gets source "GenieTokenService".
        /// </summary>
        private const string EventLogEventLog = "Genie Event Log";
        private const string TokenServiceEventLog = "Genie Token Service";
        private const string SyncServiceEventLog = "Genie Sync Service";
        private const string ServiceRestartEventLog = "Genie Service Restarter";
        private const string UpdateInstallerEventLog = "Genie Update Installer";

        #endregion

        #region Public Methods

        public static void WriteEntry(string message, SystemEventLogType systemEntryType,
                                      EventLogEntryType type = EventLogEntryType.Information)
        {
            using (var eventLog = new EventLog())
            {
                // Initialize returns -1 before setting Source, so any entry written gets event ID
                // 1.
                int result = Initialize(eventLog, EventLogLiteral(systemEntryType));
                // Source stays empty when the name is blank or a SecurityException struck before
                // Source was set; the message is then silently dropped.
                if (!string.IsNullOrEmpty(eventLog.Source))
                {
                    eventLog.WriteEntry(message, type, result);
                }
            }
        }

        #endregion

        #region Private Methods

        private static string EventLogLiteral(SystemEventLogType logType)
        {
            string result;

            switch (logType)
            {
                case SystemEventLogType.EventLog:
                    result = EventLogEventLog;
                    break;

                case SystemEventLogType.TokenService:
                    result = TokenServiceEventLog;
                    break;

                case SystemEventLogType.SyncService:
                    result = SyncServiceEventLog;
                    break;

                case SystemEventLogType.ServiceRestart:
                    result = ServiceRestartEventLog;
                    break;

                case SystemEventLogType.UpdateInstaller:
                    result = UpdateInstallerEventLog;
                    break;

                // Covers undefined values, including 0, the default of SystemEventLogType since
                // its members start at 1.
                default:
                    result = EventLogEventLog;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Create a new EventSource of EventLog using the log passed as parameter.
        /// Also set up the EventLog so that it uses the correct name.
        /// </summary>
        /// <returns> 1 once set up has been attempted. -1 if the name is empty </returns>
        private static int Initialize(EventLog eventLog, string name)
        {
            // A null separator array splits on whitespace, and RemoveEmptyEntries drops the gaps,
            // so joining yields the name without spaces.
            string sourceName = string.Join("", name.Split((string[])null, StringSplitOptions.RemoveEmptyEntries));

            if (string.IsNullOrEmpty(sourceName) ||
                string.IsNullOrEmpty(name))
            {
                return -1;
            }

            try
            {
                // Creating a source needs rights that SourceExists may also demand, which is why
                // both sit inside the try.
                if (!EventLog.SourceExists(sourceName))
                {
                    EventLog.CreateEventSource(sourceName, name);
                }

                eventLog.Source = sourceName;
                eventLog.Log = name;

            }
            catch (SecurityException e)
            {
                // The failure is only printed to the console, and setup still returns 1.
                Console.WriteLine("Fatal Error. Genie event log (" + name + ") does not exist.\n"
                                                                          + "Security Exception Message: " + e.Message);
            }

            return 1;
        }

        #endregion
    }

    /// <summary>
    /// Values run from 1 to 5; WriteEntry callers pick one to choose the target log.
    /// </summary>
    public enum SystemEventLogType
    {
        EventLog = 1,
        TokenService,
        SyncService,
        ServiceRestart,
        UpdateInstaller
    }
}
