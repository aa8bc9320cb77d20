/*
 * Runs the static EventLogManager over calls, messages, events and alarms in the shared database,
 * checking how each list filters by state or time. Each test finds its own rows by the ID returned
 * from its insert or by a GUID mark. The tests run one at a time in the database collection. The
 * recent-events count and the alarm clear-out depend on that, because they see every row in their
 * table.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ConciergeDatabase.v2;
using ConciergeDatabase.v2.Events;
using Xunit;

namespace Concierge.Tests.ConciergeDatabase
{
    [Collection("ConciergeDatabase")]
    public class EventLogTests
    {
        public EventLogTests(ServerFixture server)
        {
            Assert.Equal(Global.Status.Success, server.Status);
        }

        [Fact]
        public async Task ACall_IsActiveWhileRingingOrConnected_AndNoLongerOnceItHasADuration()
        {
            // The insert returns the stored row, and its CallID is positive.
            CallLog call = await EventLogManager.InsertCallLog("Concierge", "1020304", CallType.Ringing);
            Assert.True(call.CallID > 0);
            Assert.Contains(await EventLogManager.RetrieveActiveCallLogs(), c => c.CallID == call.CallID);

            Assert.True(await EventLogManager.UpdateInfoOnCall(call.CallID, CallType.Connected));
            Assert.Contains(await EventLogManager.RetrieveActiveCallLogs(), c => c.CallID == call.CallID && c.CallInfo == (int)CallType.Connected);

            // Once a duration is set, the call leaves the active list. It can still be found in
            // the week list, which also keeps the number dialled.
            Assert.True(await EventLogManager.UpdateTimeOnCall(call.CallID, 42));
            Assert.DoesNotContain(await EventLogManager.RetrieveActiveCallLogs(), c => c.CallID == call.CallID);
            CallLog ended = (await EventLogManager.RetrieveWeekCallLogs()).Single(c => c.CallID == call.CallID);
            Assert.Equal(42, ended.TimeOnCall);
            Assert.Equal("1020304", ended.To);
        }

        [Fact]
        public async Task AMessage_IsLoggedAsPlainText_AndEachStatusIsSetOnce()
        {
            MessageLog message = await EventLogManager.InsertMessageLog(7, "Parcel at the desk");
            // The returned content wraps the text in tags carrying the new ID, but the stored row
            // holds only the plain text.
            Assert.Equal($"<messageLogId>{message.MessageID}</messageLogId><messageContent>Parcel at the desk</messageContent>", message.MessageContent);

            Assert.True(await EventLogManager.UpdateSentMessageStatus(message.MessageID));
            // Each status update returns true only the first time for a message; setting it again,
            // or using an unknown ID, returns false.
            Assert.False(await EventLogManager.UpdateSentMessageStatus(message.MessageID));
            Assert.True(await EventLogManager.UpdateReceivedMessageStatus(message.MessageID));
            Assert.True(await EventLogManager.UpdateReadMessageStatus(message.MessageID));
            Assert.False(await EventLogManager.UpdateReceivedMessageStatus(-1));

            MessageLog stored = (await EventLogManager.RetrieveWeekMessageLogs(0)).Single(m => m.MessageID == message.MessageID);
            Assert.Equal("Parcel at the desk", stored.MessageContent);
            Assert.True(stored.SentStatus && stored.ReceivedStatus && stored.ReadStatus);
            Assert.Equal(7, stored.NetworkID);
        }

        [Fact]
        public async Task Events_AreListedByRecentTodayDayAndWeek()
        {
            // The GUID goes in the To field, so each time-window list below can be narrowed to
            // this test's three rows.
            string mark = Guid.NewGuid().ToString();
            // Two days back is before today and the 25 hours, inside the week; ten days is outside all.
            EventLog tenDays = await EventLogManager.InsertEventLog(EventType.System, TransmissionDirection.None, SeverityLevel.Low, "Concierge", mark, "ten days", null, DateTime.Now.AddDays(-10));
            EventLog twoDays = await EventLogManager.InsertEventLog(EventType.Alarm, TransmissionDirection.Inbound, SeverityLevel.High, "Panel", mark, "two days", null, DateTime.Now.AddDays(-2));
            EventLog now = await EventLogManager.InsertEventLog(EventType.Call, TransmissionDirection.Outbound, SeverityLevel.Information, "Concierge", mark, "now", "placed a call");

            // The two most recent events are this test's "now" and then "two days" entries. The
            // ten-day entry is older than both, so it is left out.
            Assert.Equal(new[] { now.EventID, twoDays.EventID }, (await EventLogManager.RetrieveRecentEventsLogs(2)).Select(e => e.EventID));
            // The two-day entry falls outside both the today list and the 24-hour list.
            Assert.Equal(new[] { "now" }, (await EventLogManager.RetrieveTodayEventLogs()).Where(e => e.To == mark).Select(e => e.LogSimple));
            Assert.Equal(new[] { "now" }, (await EventLogManager.Retrieve24HrsEventLogs()).Where(e => e.To == mark).Select(e => e.LogSimple));
            // The week window takes in the two-day entry but not the ten-day one.
            Assert.Equal(new[] { "two days", "now" }, (await EventLogManager.RetrieveWeekEventLogs()).Where(e => e.To == mark).OrderBy(e => e.EventID).Select(e => e.LogSimple));
            EventLog stored = (await EventLogManager.RetrieveEventLogs()).Single(e => e.EventID == twoDays.EventID);
            Assert.Equal((int)SeverityLevel.High, stored.Severity);
            // Severity is stored as the enum's int value, and a null detail stays null.
            Assert.Null(stored.LogDetailed);
        }

        [Fact]
        public async Task AnAlarm_IsRaisedAcknowledgedListedByDateAndDeleted()
        {
            AlarmLog alarm = await EventLogManager.InsertAlarmLog(3, "1020304", 11);
            // Acknowledging an unknown alarm returns null instead of throwing.
            Assert.Null(await EventLogManager.AcknowledgeAlarm(-1, "no such alarm"));

            AlarmLog acknowledged = await EventLogManager.AcknowledgeAlarm(alarm.AlarmID, "resident is fine");
            Assert.True(acknowledged.IsAcknowledged);

            AlarmLog listed = (await EventLogManager.ListAllAlarmLogsByDate(DateTime.Today)).Single(a => a.AlarmID == alarm.AlarmID);
            Assert.Equal("resident is fine", listed.Comment);
            Assert.NotNull(listed.AcknowledgeOn);
            Assert.Equal(11, listed.Tracker);
            // Listing by date matches the day the alarm was raised, so yesterday's list does not
            // include it.
            Assert.Empty((await EventLogManager.ListAllAlarmLogsByDate(DateTime.Today.AddDays(-1))).Where(a => a.AlarmID == alarm.AlarmID));
            Assert.Equal(alarm.AlarmID, (await EventLogManager.ListAllAlarmLogs(1)).Single().AlarmID);

            // This clears every alarm, not just this test's, which is why the final list must be
            // empty.
            Assert.True(await EventLogManager.DeleteAlarmLogs());
            Assert.Empty(await EventLogManager.ListAllAlarmLogs());
        }
    }
}
