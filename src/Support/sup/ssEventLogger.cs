/*
 * Three static methods write a message at Information, Error or Warning level through one
 * EventLog, whose source is registered when the class is first used.
 */
using System;
using System.Diagnostics;

namespace Support.sup
{
    /// <summary>
    /// Writes to the Windows event log under the "briririo" source in the "briririo_log" log.
    /// </summary>
    public static class ssEventLogger
    {
        private static EventLog EL;

        static ssEventLogger()
        {
            // If checking or registering the source throws, the type initializer fails, and every
            // later call into the class throws TypeInitializationException.
            if (!EventLog.SourceExists("briririo"))
                EventLog.CreateEventSource("briririo", "briririo_log");

            EL = new EventLog();
            EL.Source = "briririo";
        }
        
        public static void AddEvent(String Message)
        {
            EL.WriteEntry(Message, EventLogEntryType.Information);
        }
        public static void AddException(String Message)
        {
            EL.WriteEntry(Message, EventLogEntryType.Error);
        }
        public static void AddWarning(String Message)
        {
            EL.WriteEntry(Message, EventLogEntryType.Warning);
        }
    }
}
