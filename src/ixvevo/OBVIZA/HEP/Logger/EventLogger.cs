/*
 * Singleton that writes messages to the Windows event log under its own source and then raises
 * events so subscribers can mirror each message. It creates the source on first use when it is
 * missing. Permission failures are written to the file log through HpLogger instead of being
 * thrown.
 */
using System.Security;
using System.Diagnostics;

namespace ixvevo.OBVIZA.HEP.Logger
{
    public class EventLogger
    {
        /// <summary>
        /// Each event starts with an empty handler, so raising it never needs a null check, even
        /// with no subscribers.
        /// </summary>
        public event logMessage Logged          = delegate { };
        public event logMessage LoggedCritical  = delegate { };
        public event logMessage LoggedWarning   = delegate { };
        public event logMessage LoggedInfo      = delegate { };

        private EventLogger()
        {
            try
            {
                if (!EventLog.SourceExists(_EventSource))
                {
                    HpLogger.Log.Information("EventLog Does not exist for HEP - Creating");
                    EventLog.CreateEventSource(_EventSource, _eventLog);
                    HpLogger.Log.Verbose("After attempting to Create EventLog for HEP. Not sure it passed - yet");
                }
            }
            catch (SecurityException se)
            {
                HpLogger.Log.Error("User has no rights to write logs = " + se.Message);
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so these names are set by the time
        /// the source check uses them.
        /// </summary>
        string _EventSource = "HP HEP";
        string _eventLog    = "HP HEP Service";

        public static EventLogger Instance
        {
            get
            {
                // The instance is created on first access.
                if (_Instance == null) _Instance = new EventLogger();
                return _Instance;
            }
        }
        static EventLogger _Instance;

        public delegate void logMessage( string message);

        public void Log(string message, EventLogEntryType severity, int eventId)
        {
            try
            {
                EventLog.WriteEntry(_EventSource, message, severity, eventId);
            }
            catch (SecurityException se)
            {
                HpLogger.Log.Error("User has no rights to write logs = " + se.Message);
            }

            // Logged fires for every entry; audit severities raise only this event.
            Logged(message);

            switch (severity)
            {
                case EventLogEntryType.Error:
                    LoggedCritical(message);
                    break;

                case EventLogEntryType.Information:
                    LoggedInfo(message);
                    break;

                case EventLogEntryType.Warning:
                    LoggedWarning(message);
                    break;
            }
        }
    }
}
