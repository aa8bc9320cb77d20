namespace ConciergeDatabase.v2.Events
{
    using System.ComponentModel;

    /// <summary>
    /// Values are stored by their order, so appending is safe but reordering changes logged
    /// meaning.
    /// </summary>
    public enum CallType {
        Incoming,
        Missed,
        Outgoing,
        Cancelled,
        Busy,
        Ringing,
        Direct
    }

    /// <summary>
    /// Description text gives the display label, so renaming a member leaves that label unchanged.
    /// </summary>
    public enum EventType {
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
    }

    /// <summary>
    /// Listed from least to most severe, so comparisons between levels follow this order.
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
        Run
    }

    public enum TransmissionDirection {
        None,
        Inbound,
        Outbound
    }
}
