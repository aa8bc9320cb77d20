/*
 * Enumerations for event records: call states, event categories with display text, severity levels
 * and transmission directions. Several enums give a second name to an existing value, so two names
 * map to one number.
 */
namespace ConciergeDatabase.v2.Events
{
    using System.ComponentModel;

    public enum CallType {
        Incoming,
        Missed,
        Outgoing,
        Cancelled,
        Busy,
        Ringing,
        Direct,
        Connected,
        Waiting,
        Pending,
        Alert,
        Monitor,
        Viewing,
        Rejected,
        DND_MUTED,
        /// <summary>
        /// Alias of Incoming with value 0; turning 0 back into text may give either name, so
        /// compare values, not strings.
        /// </summary>
        Inbound = Incoming
    }

    public enum EventType {
        /// <summary>
        /// The Description text is read only through reflection; the stored value is still the
        /// declaration position, with Call at 0.
        /// </summary>
        [Description("Call Event")]
        Call,
        [Description("Message Event")]
        Message,
        [Description("Resident Panel Event")]
        ResidentPanel,
        [Description("Access Control Event")]
        AccessControl,
        [Description("System Event")]
        System,
        [Description("Alarm Event")]
        Alarm,
        [Description("Informative Event")]
        Informative,
        [Description("Information Event")]
        Information,
        [Description("Control Event")]
        Control,
        [Description("Room Control Event")]
        RoomControl,
        [Description("Door Event")]
        Door,
        [Description("Software Event")]
        Software,
        [Description("Network Event")]
        Network,
        [Description("Info Event")]
        Info,
        [Description("Warning Event")]
        Warning,
    }

    /// <summary>
    /// Listed from least to most severe, so comparisons between levels follow this order.
    /// The names after Run are not in order of severity.
    /// </summary>
    public enum SeverityLevel {
        NoActionRequired,
        Information,
        Low,
        LowMedium,
        Medium,
        MediumHigh,
        High,
        VeryHigh,
        Extreme,
        Urgent,
        Run,
        Normal,
        Notice,
        Warning,
        Error,
        Debug,
        GeneralMessage,
        CallEvent,
        GuardCall,
        EmergencyResponse,
        SystemEvent,
        Alert,
        /// <summary>
        /// Upper-case aliases share the values of Information and Warning, so either spelling
        /// parses to the same level.
        /// </summary>
        INFORMATION = Information,
        WARNING = Warning
    }

    public enum TransmissionDirection {
        None,
        Inbound,
        Outbound,
        DEVICE,
        /// <summary>
        /// Incoming and Outgoing alias Inbound and Outbound, values 1 and 2.
        /// </summary>
        Incoming = Inbound,
        Outgoing = Outbound
    }
}
