using ConciergeDatabase.v2.Directory;
using ConciergeDatabase.v2.Events;
using System.Threading.Tasks;
using VelraVia;

namespace ConciergeApplication
{
    /// <summary>
    /// Writes the program's own entries to the event log as resident panel events, from the
    /// resident whose panel raised them to the concierge.
    /// </summary>
    public class Logger
    {
        public class LogEntry
        {
            /// <summary>
            /// Each value is the event log's severity of the same name.
            /// </summary>
            public enum LogType
            {
                INFORMATION = (int)SeverityLevel.Information
            }

            /// <summary>
            /// The resident whose panel an entry comes from.
            /// </summary>
            public class GeneratedBy
            {
                public GeneratedBy(DirectoryResidentView resident)
                {
                    Resident = resident.storedData as ResidentData;
                }

                public ResidentData Resident { get; }
            }
        }

        /// <summary>
        /// Writes one entry; the message is both its short and its detailed text, and its source
        /// is the resident's plot number.
        /// </summary>
        public async Task Log(LogEntry.LogType type, string message, LogEntry.GeneratedBy generatedBy)
        {
            await EventLogManager.InsertEventLog(EventType.ResidentPanel, TransmissionDirection.Inbound, (SeverityLevel)type,
                generatedBy.Resident._room.PlotNumber.ToString(), "Concierge", message, message);
        }
    }
}
