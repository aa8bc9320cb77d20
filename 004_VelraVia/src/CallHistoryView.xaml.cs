using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace VelraVia
{
    /// <summary>
    /// One row of the call history list.
    /// </summary>
    public partial class CallHistoryView : UserControl
    {
        /// <summary>
        /// Cast from the stored call log value, so it keeps the order of
        /// ConciergeDatabase.v2.Events.CallType.
        /// </summary>
        public enum CallType
        {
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
            DND_MUTED
        }

        /// <summary>
        /// The caller as shown, with the resident's name where the plot is known.
        /// </summary>
        public string CallFrom { get; }

        /// <summary>
        /// The called party as shown, with the resident's name where the plot is known.
        /// </summary>
        public string CallTo { get; }

        public CallHistoryView(DateTime calledOn, string from, string to, CallType callType, int timeOnCall, Dictionary<string, Dictionary<string, string>> residentLookup)
        {
            InitializeComponent();

            lblFrom.Content = CallFrom = Describe(from, residentLookup);
            lblTo.Content = CallTo = Describe(to, residentLookup);
            lblTime.Content = calledOn.ToString("h:mm tt d/MMM/yy");
            lblCallType.Content = callType.ToString();
            lblTimeOnCall.Content = TimeSpan.FromSeconds(timeOnCall).ToString(@"hh\:mm\:ss");
        }

        private static string Describe(string party, Dictionary<string, Dictionary<string, string>> residentLookup)
        {
            if (party != null && residentLookup != null && residentLookup.TryGetValue(party, out Dictionary<string, string> resident))
                return $"{resident["FirstName"]} {resident["Surname"]} ({party})";
            return party ?? string.Empty;
        }
    }
}
