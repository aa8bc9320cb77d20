/*
 * Routes each parsed intercom message, a string dictionary whose "Event" path picks the branch, to
 * a handler. Heartbeats record each sender address once in two lists. Alarm triggers parse zone,
 * sensor and state, match a resident by IP or plot, log or update the console, then raise the
 * alarm dialog on the UI thread. Talk-logger messages are classified into direction, call type and
 * resident from the shape of the party strings, then by call mode update monitor status, write
 * event and call logs, and keep trackedCallLogs, isOnCall and timeOnCallTimer in step. Every
 * branch reads e["Raw"].
 */
using NorviVia;
using ConciergeApplication.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ObviFen;
using DnakeSipListener;
using VelraVia.Debug;
using ConciergeDatabase.v2.Events;
using VelraVia;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading;
using System.IO;

namespace ConciergeApplication
{
    /// <summary>
    /// Interaction logic for ConciergeUI.xaml
    /// </summary>
    public partial class ConciergeUI : Window
    {
        /// <summary>
        /// The branch is chosen by exact, case-sensitive comparison of e["Event"]. Keys read with
        /// the indexer ("Event", "Raw", "Mode", "To", and "ID" when "From" is absent) throw
        /// KeyNotFoundException when missing; outside the try blocks that exception reaches whoever
        /// awaits this method.
        /// </summary>
        private async Task ProcessMessagesAsync(Dictionary<string, string> e)
        {
            if (e["Event"] == "/msg/hearbeat")
            {
                // The empty catch means a bad heartbeat, such as one without "Address", is dropped
                // without a trace rather than ending the method with an exception.
                try
                {
                    consoleWindow?.AddItemToConsole(e["Raw"], Colors.ForestGreen);
                    // Deduplicates by "Address": the first heartbeat from an address is stored and
                    // later heartbeats from the same address are ignored, so the stored entry
                    // keeps the values of that first message.
                    if (monitorHeartbeat.FirstOrDefault(x => x["Address"] == e["Address"]) == null)
                    {
                        monitorHeartbeat.Add(e);
                    }

                    // The shared state list is checked on its own, so an address already present
                    // in the local list can still be added here, and the reverse.
                    if (ConciergeStateManager.MonitorHeartBeat.FirstOrDefault(x => x["Address"] == e["Address"]) == null)
                    {
                        ConciergeStateManager.MonitorHeartBeat.Add(e);
                    }
                }
                catch (Exception)
                {
                }
            }
            else if (e["Event"] == "/msg/alarm/trigger")
            {
                consoleWindow?.AddItemToConsole(e["Raw"], Colors.Orange);
                // With alarm control switched off, an alarm trigger is only echoed to the console;
                // nothing is parsed, logged or raised.
                if(AppSettings.Config.AlarmSettings.EnableAlarmControl)
                {
                    string ip = null;
                    // -1 marks a value that was not supplied; the log line below prints it as "Not
                    // Specified".
                    int alarmZone = -1, alarmSensor = -1, triggeredState = -1;
                    string alarmMessage = string.Empty;

                    e.TryGetValue("IpAddress", out ip);

                    // int.TryParse writes 0 on failure, so a present but non-numeric "Triggered"
                    // ends up as 0, not -1; only a missing key keeps -1.
                    if (e.TryGetValue("Triggered", out string triggeredStr))
                    {
                        int.TryParse(triggeredStr, out triggeredState);
                    }

                    // Worked cases: Zone "2" gives 3; missing Zone stays -1; a non-numeric Zone
                    // leaves 0 from the failed TryParse and skips the increment, so it is logged
                    // as zone 0.
                    if (e.TryGetValue("Zone", out string zoneStr) && int.TryParse(zoneStr, out alarmZone))
                    {
                        alarmZone = alarmZone + 1; // 0 base index to 1 base index.
                    }

                    // An empty "SensorEnum" keeps the -1 sentinel; a non-empty value that is not a
                    // number becomes 0 through the failed TryParse.
                    if (e.TryGetValue("SensorEnum", out string sensorStr) && 
                        !string.IsNullOrEmpty(sensorStr))
                    {
                        int.TryParse(sensorStr, out alarmSensor);
                    }
                    // If "Description" is absent, TryGetValue sets alarmMessage to null, not
                    // string.Empty. The checks further down use IsNullOrEmpty, so both cases print
                    // the same way.
                    e.TryGetValue("Description", out alarmMessage);

                    DirectoryResidentView resident = null;
                    // Residents are matched by monitor IP when one is given. Otherwise they are
                    // matched by plot number taken from "Address"; a missing or non-numeric
                    // "Address" matches no resident. Entries that are not residents are skipped.
                    if (!string.IsNullOrEmpty(ip))
                    {
                        // Only the first resident whose telephone IP equals the alarm's IP is
                        // used, so duplicate IPs in the list resolve to the earlier entry.
                        resident = ConciergeStateManager.MessageViewList.FirstOrDefault(x =>
                        {
                            return (x.storedData as ConciergeDatabase.v2.Directory.ResidentData)?._tele._ipAddress == ip;
                        });
                    }
                    else if (e.TryGetValue("Address", out string address) && long.TryParse(address, out long plot))
                    {
                        resident = ConciergeStateManager.MessageViewList.FirstOrDefault(x =>
                        {
                            return (x.storedData as ConciergeDatabase.v2.Directory.ResidentData)?._room.PlotNumber == plot;
                        });
                    }

                    // A matched resident gets an information log entry attributed to it, including
                    // its current MonitorStatus; with no match the console's alarm status is
                    // updated instead. Either way the dialog is raised afterwards.
                    if (resident != null)
                    {
                        var screen = resident.storedData as ConciergeDatabase.v2.Directory.ResidentData;
                        // The log write runs on a pool thread, but it is awaited, so the dialog
                        // below is not raised until the log call has completed.
                        await Task.Run(async () =>
                        {
                            // Example: Zone 3, no sensor, Triggered 1 and no description give
                            // "Zone:3 - Sensor: Not Specified - State: 1 - Messages: Not
                            // Specified".
                            await logger.Log(ConciergeApplication.Logger.LogEntry.LogType.INFORMATION, $"Triggered Alarm - Zone:{(alarmZone == -1 ? "Not Specified" : alarmZone.ToString())} " +
                                $"- Sensor: {(alarmSensor == -1 ? "Not Specified" : alarmSensor.ToString())} - State: {(triggeredState == -1 ? "Not Specified" : triggeredState.ToString())} - Messages: {(string.IsNullOrEmpty(alarmMessage) ? "Not Specified" : alarmMessage)} - Event: {resident.MonitorStatus.ToString()}", new ConciergeApplication.Logger.LogEntry.GeneratedBy(resident)).ConfigureAwait(false);

                        });
                    }
                    else
                    {
                        // consoleWindow may be null; the null-conditional call then does nothing
                        // and the dialog is still raised.
                        await Task.Run(async () =>
                        {
                            consoleWindow?.UpdateAlarmStatus(alarmZone, alarmSensor, triggeredState);
                        });
                    }

                    // Main will handle.
                    await this.Dispatcher.Invoke(async () =>
                    {
                        // Runs through the window's Dispatcher so the dialog is raised on the UI
                        // thread. resident is null when no match was found and alarmMessage can be
                        // null, so the handler receives both as they are.
                        Main.AlarmDialogHandler.RaiseAlarmDialog(resident, alarmZone, alarmSensor, triggeredState, alarmMessage);
                    } );
                }
            }
            else if (e["Event"] == "/msg/talk/query")
            {
                // Talk queries are only displayed; they change no state.
                consoleWindow?.AddItemToConsole(e["Raw"], Colors.Gold);
            }
            else if (e["Event"] == "/msg/talk/logger")
            {
                consoleWindow?.AddItemToConsole(e["Raw"], Colors.Turquoise);

                // Enum.Parse accepts a member name or a numeric string and throws for anything
                // else; this sits outside the try below, so an unknown mode escapes the method
                // before any state changes.
                DnakeCallMode mode = (DnakeCallMode)Enum.Parse(typeof(DnakeCallMode), e["Mode"]);

                string fromPartyStr = string.Empty;
                string otherPartyStr = string.Empty;

                // Only the exact value "1" marks a slave node; an empty or different value is
                // processed normally.
                if (e.ContainsKey("IsSlave") && 
                    !string.IsNullOrEmpty(e["IsSlave"]) && 
                    e["IsSlave"] == "1")
                {
                    // We don't handle any messages from the slave nodes as we can just ignore it.
                    return;
                }
                    
             
                // The calling party comes from "From" when present, otherwise from "ID"; the
                // called party always comes from "To".
                if (e.ContainsKey("From"))
                {
                    fromPartyStr = e["From"].ToString();
                }
                else
                {
                    fromPartyStr = e["ID"].ToString();
                }

                otherPartyStr = e["To"].ToString();



                try
                {


                    #region New Processing


                    #region Detection

                    ConciergeDatabase.v2.Directory.ResidentData screen = null;
                    CallType? callType = null;
                    TransmissionDirection? transmissionDirection = null;

                    string
                        to = "",
                        from = "";

                   

                    // Drops the last two characters when the string is longer than two, e.g.
                    // "10101" becomes "101"; strings of length two or less are kept whole. The
                    // redacted forms are compared against _extensionNumbers and _resNumbers and
                    // are used in the call lookups below.
                    string otherPartyRedacted = otherPartyStr.Length - 2 > 0 ? otherPartyStr.Substring(
                                                                       0, otherPartyStr.Length - 2) : otherPartyStr;

                    string fromPartyRedacted = fromPartyStr.Length - 2 > 0 ? fromPartyStr.Substring(
                                                                       0, fromPartyStr.Length - 2) : fromPartyStr;

                    #region Outgoing - Monitor/Guardhouse (any) -> Emergency

                    // The branches below are tested top-down and the first match wins: the literal
                    // "Concierge" beats address forms, a four-part address beats the seven-part
                    // form, and the "99" cases are tried last. A message matching none of them
                    // returns at the final else.
                    if (fromPartyStr == "Concierge")
                    {
                        transmissionDirection = TransmissionDirection.Outgoing;
                        callType = CallType.Monitor;

                        // This lookup compares the whole extension and resident number fields for
                        // equality with the redacted callee, unlike the seven-part branches, which
                        // split those fields into lists.
                        var resident = ConciergeStateManager.DirectoryViewList.FirstOrDefault(x =>
                        {
                            return (x.storedData as ConciergeDatabase.v2.Directory.ResidentData)._tele._extensionNumbers == otherPartyRedacted ||
                                   (x.storedData as ConciergeDatabase.v2.Directory.ResidentData)._tele._resNumbers == otherPartyRedacted;
                        });

                        if (resident != null)
                        {
                            screen = resident.storedData as ConciergeDatabase.v2.Directory.ResidentData;
                        }

                        from = fromPartyStr;
                        to = otherPartyStr;
                    }
                    #endregion
                    #region Outgoing - Emergency -> Monitor/Guardhouse (any)
                    else if (otherPartyStr == "Concierge")
                    {
                        // With Concierge as the callee the call is Incoming/Alert, and the
                        // resident is found from the caller's redacted number instead.
                        transmissionDirection = TransmissionDirection.Incoming;
                        callType = CallType.Alert;

                        var resident = ConciergeStateManager.DirectoryViewList.FirstOrDefault(x =>
                        {
                            return (x.storedData as ConciergeDatabase.v2.Directory.ResidentData)._tele._extensionNumbers == fromPartyRedacted ||
                                   (x.storedData as ConciergeDatabase.v2.Directory.ResidentData)._tele._resNumbers == fromPartyRedacted;
                        });

                        if (resident != null)
                        {
                            screen = resident.storedData as ConciergeDatabase.v2.Directory.ResidentData;

                         
                        }

                        from = fromPartyStr;
                        to = otherPartyStr;
                    }
                    #endregion

                    #region Incoming - Monitor -> Concierge
                    else if ((fromPartyStr.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries) != null) &&
                        (fromPartyStr.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Length == 4) &&
                                IPAddress.TryParse(fromPartyStr, out IPAddress address))
                    {
                        // Reached when From splits into four non-empty dot parts and parses as an
                        // IP address. The resident is matched on the exact IP, and the logged
                        // caller is rewritten to "Concierge" while the callee keeps the raw To.
                        transmissionDirection = TransmissionDirection.Outgoing;
                        callType = CallType.Monitor;
                        var resident = ConciergeStateManager.DirectoryViewList.FirstOrDefault(x =>
                        {
                            return (x.storedData as ConciergeDatabase.v2.Directory.ResidentData)._tele._ipAddress == fromPartyStr;
                        });

                        if (resident != null)
                        {
                            screen = resident.storedData as ConciergeDatabase.v2.Directory.ResidentData;
                        }

                    
                        from = "Concierge";
                        to = otherPartyStr;
                    }
                    #endregion
                    #region Incoming - Concierge -> Monitor
                    else if ((otherPartyStr.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries) != null) &&
                        (otherPartyStr.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Length == 4) &&
                                IPAddress.TryParse(otherPartyStr, out IPAddress otherAddress))
                    {
                        // Mirror of the previous branch for a To that is a dotted address:
                        // Incoming/Alert, resident matched on that IP, and the logged callee
                        // becomes "Concierge".
                        transmissionDirection = TransmissionDirection.Incoming;
                        callType = CallType.Alert;

                        var resident = ConciergeStateManager.DirectoryViewList.FirstOrDefault(x =>
                        {
                            return (x.storedData as ConciergeDatabase.v2.Directory.ResidentData)._tele._ipAddress == otherPartyStr;
                        });

                        if (resident != null)
                        {
                            screen = resident.storedData as ConciergeDatabase.v2.Directory.ResidentData;
                        }

                       

                        from = fromPartyStr;
                        to = "Concierge";
                    }
                    #endregion

                    #region Outgoing - Monitor/Guardhouse (any) -> Neighbouring Extension
                    else if ((fromPartyStr.Split(new char[] { '.', ':', '@' }, StringSplitOptions.RemoveEmptyEntries) != null) &&
                        (fromPartyStr.Split(new char[] { '.', ':', '@' }, StringSplitOptions.RemoveEmptyEntries).Length == 7))
                    {
                        transmissionDirection = TransmissionDirection.Outgoing;
                        callType = CallType.Monitor;

                        var resident = ConciergeStateManager.DirectoryViewList.FirstOrDefault(x =>
                        {
                            bool foundExtensions = ((x.storedData as ConciergeDatabase.v2.Directory.ResidentData)._tele._extensionNumbers).Split(new char[] { '/', ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Contains(otherPartyStr);
                            bool foundResidents = ((x.storedData as ConciergeDatabase.v2.Directory.ResidentData)._tele._resNumbers).Split(new char[] { '/', ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Contains(otherPartyStr);
                            return foundExtensions || foundResidents;
                        });

                        if (resident != null)
                        {
                            screen = resident.storedData as ConciergeDatabase.v2.Directory.ResidentData;
                        }

                      
                        from = "Concierge";
                        to = otherPartyStr;
                    }
                    #endregion
                    #region Outgoing - Neighbouring Extension -> Monitor/Guardhouse (any)
                    else if ((otherPartyStr.Split(new char[] { '.', ':', '@' }, StringSplitOptions.RemoveEmptyEntries) != null) &&
                        (otherPartyStr.Split(new char[] { '.', ':', '@' }, StringSplitOptions.RemoveEmptyEntries).Length == 7))
                    {
                        // Mirror for a seven-part To: the caller's full From is searched in the
                        // residents' split number lists, and the logged callee becomes
                        // "Concierge".
                        transmissionDirection = TransmissionDirection.Incoming;
                        callType = CallType.Alert;

                        var resident = ConciergeStateManager.DirectoryViewList.FirstOrDefault(x =>
                        {
                            bool foundExtensions = ((x.storedData as ConciergeDatabase.v2.Directory.ResidentData)._tele._extensionNumbers).Split(new char[] { '/', ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Contains(fromPartyStr);
                            bool foundResidents = ((x.storedData as ConciergeDatabase.v2.Directory.ResidentData)._tele._resNumbers).Split(new char[] { '/', ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Contains(fromPartyStr);
                            return foundExtensions || foundResidents;
                        });

                        if (resident != null)
                        {
                            screen = resident.storedData as ConciergeDatabase.v2.Directory.ResidentData;
                        }

                       
                        from = fromPartyStr;
                        to = "Concierge";
                    }
                    #endregion
                    #region Special case - Monitor/Guardhouse -> Concierge audio/video streaming call

                    else if (e.ContainsKey("From") && fromPartyRedacted.EndsWith("99"))
                    {
                        // Needs a "From" key and a redacted caller ending in "99", e.g. From
                        // "1019901" redacts to "10199". The call is typed as Viewing and the
                        // resident is matched on that redacted caller.
                        transmissionDirection = TransmissionDirection.Outgoing;
                        callType = CallType.Viewing;

                        var resident = ConciergeStateManager.DirectoryViewList.FirstOrDefault(x =>
                        {
                            return (x.storedData as ConciergeDatabase.v2.Directory.ResidentData)._tele._extensionNumbers == fromPartyRedacted ||
                                   (x.storedData as ConciergeDatabase.v2.Directory.ResidentData)._tele._resNumbers == fromPartyRedacted;
                        });

                        if (resident != null)
                        {
                            screen = resident.storedData as ConciergeDatabase.v2.Directory.ResidentData;
                        }

                        from = fromPartyStr;
                        to = otherPartyStr;
                    }
                    #endregion
                    #region Special case - Concierge -> Monitor/Guardhouse audio/video streaming call
                    else if (e.ContainsKey("ID") && fromPartyRedacted.EndsWith("99"))
                    {
                        // A caller ending in "99" that has a "From" key is taken by the branch
                        // above, so this one fires only when the caller came from "ID". It is
                        // typed Incoming/Alert and matched on the redacted callee.
                        transmissionDirection = TransmissionDirection.Incoming;
                        callType = CallType.Alert;

                        var resident = ConciergeStateManager.DirectoryViewList.FirstOrDefault(x =>
                        {
                            return (x.storedData as ConciergeDatabase.v2.Directory.ResidentData)._tele._extensionNumbers == otherPartyRedacted ||
                                   (x.storedData as ConciergeDatabase.v2.Directory.ResidentData)._tele._resNumbers == otherPartyRedacted;
                        });

                        if (resident != null)
                        {
                            screen = resident.storedData as ConciergeDatabase.v2.Directory.ResidentData;
                        }

                      
                        from = fromPartyStr;
                        to = "Concierge";
                    }
                    #endregion
                    else
                    {
                        // Messages whose parties fit none of the shapes are dropped without a log
                        // or status change.
                        return;
                    }
                    #endregion

                    // Nothing is recorded for a call whose resident is unknown; every case below
                    // depends on screen._room.RoomID, so screen must be non-null past this point.
                    if (screen == null || !transmissionDirection.HasValue || !callType.HasValue || string.IsNullOrEmpty(to) || string.IsNullOrEmpty(from))
                    {
                        return;
                    }


                    // The Ringing case appends to trackedCallLogs and isOnCall together. Answered,
                    // CallEnded and Cancelled find the entry by index, so the two lists must stay
                    // the same length and in the same order.
                    switch (mode)
                    {
                        // Sets the resident to Talking, logs the answer, then changes the tracked
                        // call's stored type to the callType detected for this message.
                        case DnakeCallMode.Answered:
                            #region Answered Call
                            try
                            {
                                this.SetMonitorStatus(screen._room.RoomID, DirectoryResidentView.MonitorStatusType.Talking);
                                await ConciergeDatabase.v2.Events.EventLogManager.InsertEventLog(EventType.Informative, transmissionDirection.Value, SeverityLevel.Normal, from, to,
                                    $"{to} has answered a call.", $"{to} has answered a call from {from}.");


                                // The call is matched on the whole logged To, against either the full
                                // or the redacted number, and the first hit wins. With no hit, idx is
                                // -1 and the indexer throws into the empty catch, after the status
                                // and event log have already been written.
                                int idx = this.trackedCallLogs.FindIndex(x => Regex.IsMatch(x.To, $@"^(?:{Regex.Escape(to)}|{Regex.Escape(otherPartyRedacted)})$"));

                                await ConciergeDatabase.v2.Events.EventLogManager.UpdateInfoOnCall(this.trackedCallLogs[idx].CallID, callType.Value);

                                // TimeOnCall is reset to 0 here. It stays -1 (checked on hang-up)
                                // for calls never answered, and the timeOnCallTimer is expected
                                // to count it up from 0.
                                this.trackedCallLogs[idx].TimeOnCall = 0;

                                // Marks the entry as active; the timer is started on each answer
                                // and stopped in CallEnded or Cancelled only once no tracked calls
                                // remain.
                                this.isOnCall[idx] = true;
                                this.timeOnCallTimer.Start();
                            }
                            catch
                            {
                            }
                            #endregion
                            break;
                        // Ends a call: status goes to Idle, the tracked entry is found the same
                        // way as in Answered, and the outcome written depends on whether the call
                        // was ever answered.
                        case DnakeCallMode.CallEnded:
                            #region HUNGUP
                            try
                            {
                                this.SetMonitorStatus(screen._room.RoomID, DirectoryResidentView.MonitorStatusType.Idle);
                                int idx = this.trackedCallLogs.FindIndex(x => Regex.IsMatch(x.To, $@"^(?:{Regex.Escape(to)}|{Regex.Escape(otherPartyRedacted)})$"));

                                // Answered sets TimeOnCall to 0 or more, so -1 identifies a call
                                // that was never picked up. Its outcome is then chosen from a
                                // still-Pending CallInfo, the detected callType and
                                // _userTriggeredCallEnd; if CallInfo is no longer Pending nothing
                                // is written, but the entry is still removed below.
                                if (this.trackedCallLogs[idx].TimeOnCall == -1)
                                {
                                    // This means someone has hung up before the monitor/monitor have picked up the phone..

                                    if (this.trackedCallLogs[idx].CallInfo == (int)CallType.Pending && callType.Value == CallType.Alert && this._userTriggeredCallEnd)
                                    {
                                        // Branch order decides the outcome: a Pending Alert ended
                                        // by the user is recorded as Rejected here, before the
                                        // Missed branch further down can match it.
                                        await ConciergeDatabase.v2.Events.EventLogManager.UpdateInfoOnCall(this.trackedCallLogs[idx].CallID, CallType.Rejected);

                                        await ConciergeDatabase.v2.Events.EventLogManager.InsertEventLog(EventType.Informative, transmissionDirection.Value, SeverityLevel.Normal, from, to,
                                            $"{to} has rejected a call.", $"{to} has rejected a call from {from}.");
                                    }
                                    else if (this.trackedCallLogs[idx].CallInfo == (int)CallType.Pending && callType.Value == CallType.Viewing)
                                    {
                                        // User is hanging up but not yet answered the phone...
                                        await ConciergeDatabase.v2.Events.EventLogManager.UpdateInfoOnCall(this.trackedCallLogs[idx].CallID, CallType.Cancelled);
                                        await ConciergeDatabase.v2.Events.EventLogManager.InsertEventLog(EventType.Informative, transmissionDirection.Value, SeverityLevel.Normal, from, to,
                                            $"The call to {to} has been cancelled.", $"The call to {to} has been cancelled by {from}.");
                                    }
                                    else if (this.trackedCallLogs[idx].CallInfo == (int)CallType.Pending && callType.Value == CallType.Alert)
                                    {
                                        // we assume this as a missed call...
                                        await ConciergeDatabase.v2.Events.EventLogManager.UpdateInfoOnCall(this.trackedCallLogs[idx].CallID, CallType.Missed);
                                        await ConciergeDatabase.v2.Events.EventLogManager.InsertEventLog(EventType.Informative, transmissionDirection.Value, SeverityLevel.Normal, from, to,
                                            $"{to} has missed a call.", $"{to} has missed a call from {from}.");
                                    }
                                    else if (this.trackedCallLogs[idx].CallInfo == (int)CallType.Pending && callType.Value == CallType.Monitor && this._userTriggeredCallEnd)
                                    {
                                        // This means Concierge has hang up to the side panel...
                                        await ConciergeDatabase.v2.Events.EventLogManager.UpdateInfoOnCall(this.trackedCallLogs[idx].CallID, CallType.Cancelled);

                                        await ConciergeDatabase.v2.Events.EventLogManager.InsertEventLog(EventType.Informative, transmissionDirection.Value, SeverityLevel.Normal, from, to,
                                            $"The call to {to} has been cancelled.", $"The call to {to} has been cancelled by {from}.");
                                    }
                                    else if (this.trackedCallLogs[idx].CallInfo == (int)CallType.Pending && callType.Value == CallType.Monitor)
                                    {
                                        await ConciergeDatabase.v2.Events.EventLogManager.UpdateInfoOnCall(this.trackedCallLogs[idx].CallID, CallType.Rejected);

                                        await ConciergeDatabase.v2.Events.EventLogManager.InsertEventLog(EventType.Informative, transmissionDirection.Value, SeverityLevel.Normal, from, to,
                                            $"{to} has rejected a call.", $"{to} has rejected a call from {from}.");
                                    }
                                }
                                else
                                {
                                    // For an answered call the duration accumulated in TimeOnCall
                                    // is saved, then a "finished" event is logged.
                                    await ConciergeDatabase.v2.Events.EventLogManager.UpdateTimeOnCall(this.trackedCallLogs[idx].CallID, this.trackedCallLogs[idx].TimeOnCall);

                                    await ConciergeDatabase.v2.Events.EventLogManager.InsertEventLog(EventType.Informative, transmissionDirection.Value, SeverityLevel.Normal, from, to,
                                            $"{to} has finished a call..", $"{to} has finished a call with {from}.");
                                }



                                // The entry is removed from both lists at the same index, so they
                                // stay aligned; entries after idx shift down by one.
                                isOnCall[idx] = false;
                                isOnCall.RemoveAt(idx);
                                trackedCallLogs.RemoveAt(idx);

                                // The timer keeps running while any other call is still tracked
                                // and stops only when the list is empty.
                                if (this.trackedCallLogs.Count == 0)
                                {
                                    this.timeOnCallTimer.Stop();
                                }
                            }
                            catch
                            {
                            }
                            #endregion
                            break;
                        #region CallMode Monitoring

                        // Unlike CallEnded, no TimeOnCall check is made: a Pending Alert or
                        // Viewing becomes Missed, a Pending Monitor ended by the user becomes
                        // Cancelled, and anything else falls through to Rejected.
                        case DnakeCallMode.Cancelled:
                            try
                            {
                                this.SetMonitorStatus(screen._room.RoomID, DirectoryResidentView.MonitorStatusType.Idle);
                                int idx = this.trackedCallLogs.FindIndex(x => Regex.IsMatch(x.To, $@"^(?:{Regex.Escape(to)}|{Regex.Escape(otherPartyRedacted)})$"));
                                if (this.trackedCallLogs[idx].CallInfo == (int)CallType.Pending &&
                                    callType.Value == CallType.Alert)
                                {
                                    // We assume this is a missed call..
                                    await ConciergeDatabase.v2.Events.EventLogManager.UpdateInfoOnCall(this.trackedCallLogs[idx].CallID, CallType.Missed);

                                    await ConciergeDatabase.v2.Events.EventLogManager.InsertEventLog(EventType.Informative, transmissionDirection.Value, SeverityLevel.Normal, from, to,
                                        $"{to} missed a call.", $"{to} missed a call from {from}.");
                                }
                                else if (this.trackedCallLogs[idx].CallInfo == (int)CallType.Pending &&
                                         callType.Value == CallType.Viewing)
                                {
                                    await ConciergeDatabase.v2.Events.EventLogManager.UpdateInfoOnCall(this.trackedCallLogs[idx].CallID, CallType.Missed);

                                    await ConciergeDatabase.v2.Events.EventLogManager.InsertEventLog(EventType.Informative, transmissionDirection.Value, SeverityLevel.Normal, from, to,
                                        $"{to} missed a call.", $"{to} missed a call from {from}.");
                                }
                                else if (this.trackedCallLogs[idx].CallInfo == (int)CallType.Pending &&
                                    callType.Value == CallType.Monitor &&
                                    this._userTriggeredCallEnd)
                                {
                                    // This means Concierge has hang up to the side panel...
                                    await ConciergeDatabase.v2.Events.EventLogManager.UpdateInfoOnCall(this.trackedCallLogs[idx].CallID, CallType.Cancelled);

                                    await ConciergeDatabase.v2.Events.EventLogManager.InsertEventLog(EventType.Informative, transmissionDirection.Value, SeverityLevel.Normal, from, to,
                                        $"The call to {to} has been cancelled.", $"The call to {to} has been cancelled by {from}.");
                                }
                                else
                                {
                                    // This else also takes entries whose CallInfo is no longer
                                    // Pending, including answered calls, and marks them Rejected.
                                    await ConciergeDatabase.v2.Events.EventLogManager.UpdateInfoOnCall(this.trackedCallLogs[idx].CallID, CallType.Rejected);

                                    await ConciergeDatabase.v2.Events.EventLogManager.InsertEventLog(EventType.Informative, transmissionDirection.Value, SeverityLevel.Normal, from, to,
                                        $"{to} has rejected a call.", $"{to} has rejected a call from {from}.");
                                }


                                isOnCall[idx] = false;
                                isOnCall.RemoveAt(idx);
                                trackedCallLogs.RemoveAt(idx);

                                // Unlike CallEnded, this checks Enabled before stopping. Stop on a
                                // System.Timers.Timer that is already stopped has no effect, so
                                // the results are the same.
                                if (this.trackedCallLogs.Count == 0 && this.timeOnCallTimer.Enabled)
                                {
                                    this.timeOnCallTimer.Stop();
                                }
                            }
                            catch
                            {

                            }

                            // Block: Monitor method.
                            break;
                        #endregion
                        #region CallMode Calling

                        // Starts tracking a call: status goes to Pending, a Pending call log is
                        // inserted and appended, then a matching false flag is appended. If
                        // InsertCallLog throws, neither list grows; a later failure in
                        // InsertEventLog leaves both additions in place, so the lists stay
                        // aligned. A second Ringing for the same To adds another entry, and later
                        // lookups hit the first one.
                        case DnakeCallMode.Ringing:
                            // Block: Calling Method.
                            try
                            {
                                this.SetMonitorStatus(screen._room.RoomID, DirectoryResidentView.MonitorStatusType.Pending);

                                this.trackedCallLogs.Add(await ConciergeDatabase.v2.Events.EventLogManager.InsertCallLog(from, to, CallType.Pending));
                                this.isOnCall.Add(false);
                                await ConciergeDatabase.v2.Events.EventLogManager.InsertEventLog(EventType.Informative, transmissionDirection.Value, SeverityLevel.Normal, from, to,
                                   $"{to} is receiving a call.", $"{to} is receiving a call from {from}.");
                            }
                            catch
                            {
                            }
                            break;
                        #endregion
                        #region CallMode StartedMonitoring

                        // Door monitoring sets the Monitoring status and logs an event; it creates
                        // no tracked call entry and does not touch the timer.
                        case DnakeCallMode.DoorMonitoringStarted:
                            // Block: Starting monitoring

                            try
                            {
                                this.SetMonitorStatus(screen._room.RoomID, DirectoryResidentView.MonitorStatusType.Monitoring);

                                await ConciergeDatabase.v2.Events.EventLogManager.InsertEventLog(EventType.Informative, transmissionDirection.Value, SeverityLevel.Normal, from, to,
                                    $"{to} is monitoring a door.", $"{to} is monitoring door {from}.");
                            }
                            catch
                            {
                            }

                            break;
                        #endregion
                        #region CallMode StopMonitoring

                        // Ending door monitoring returns the resident to Idle and logs it; the
                        // tracked call lists are left unchanged.
                        case DnakeCallMode.DoorMonitoringEnded:
                            // Block: Stop monitoring.
                            try
                            {
                                this.SetMonitorStatus(screen._room.RoomID, DirectoryResidentView.MonitorStatusType.Idle);
                                await ConciergeDatabase.v2.Events.EventLogManager.InsertEventLog(EventType.Informative, transmissionDirection.Value, SeverityLevel.Normal, from, to,
                                    $"{to} has stopped monitoring a door.", $"{to} has stopped monitoring door {from}.");
                            }
                            catch
                            {
                            }
                            break;
                        #endregion
                        #region CallMode UNLOCKED

                        // An unlock is only logged; monitor status and tracked calls are not
                        // changed.
                        case DnakeCallMode.UnlockCommand:
                            // Block: Unlocked.
                            try
                            {
                                await ConciergeDatabase.v2.Events.EventLogManager.InsertEventLog(EventType.Informative, transmissionDirection.Value, SeverityLevel.Normal, from, to,
                                    $"{to} has unlocked a door.", $"{to} has unlocked door {from}.");
                            }
                            catch
                            {
                            }
                            break;
                            #endregion
                    }

                    transmissionDirection = null;
                    callType = null;
                    #endregion

                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Events with any other path are only shown in the console, in white.
                consoleWindow?.AddItemToConsole(e["Raw"], Colors.White);
            }
        }
    }
}
