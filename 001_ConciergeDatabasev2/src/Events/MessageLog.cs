/*
 * Maps one stored message: its network id, text and send time, three independent delivery flags,
 * and ReadOn as a nullable read time.
 */
namespace ConciergeDatabase.v2.Events
{
    using System;
    
    public class MessageLog
    {
        public int MessageID { get; set; }
        public bool SentStatus { get; set; }
        public bool ReceivedStatus { get; set; }
        public bool ReadStatus { get; set; }
        public int NetworkID { get; set; }
        public string MessageContent { get; set; }
        public System.DateTime SentOn { get; set; }
        public Nullable<System.DateTime> ReadOn { get; set; }
    }
}
