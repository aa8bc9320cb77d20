/*
 * Connects to one access controller over TCP and exchanges framed binary messages with it. Connect
 * opens the socket and, once it is connected, starts a background loop. That loop cuts incoming
 * bytes into frames beginning with 0x02. It acknowledges heartbeat, alarm, card swipe and card
 * state frames and parses them into events, and parks every other verified frame in
 * listResponseFrames. SendInstruction writes a request on the same stream and polls that list for
 * a frame with the same command and door, retrying when none arrives. SendBatchCards sizes its
 * chunks from Functions, which only a parsed heartbeat sets, so a heartbeat must have arrived
 * first.
 */
using AccessControlLibrary.Common;
using static AccessControlLibrary.Common.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AccessControlLibrary.AccessController.Depricated
{

    public class IControllerV2
    {
        #region Declarations
        /// <summary>
        /// Replaced by Initialise on each connection attempt; the listener and the send path both
        /// test its Connected flag before touching the stream.
        /// </summary>
        internal TcpClient client;
        /// <summary>
        /// Stream of client, taken in OnConnected. Shared by SendInstructionWithResponse, which
        /// writes requests, and the listener loop, which reads frames and writes acknowledgements.
        /// </summary>
        internal NetworkStream nwStream;
        private int lastCardSwipeRecord;
        private int lastAlarmRecord;
        private int lastCardStateRecord;
        #endregion

        #region Enums
        /// <summary>
        /// Values are door counts, so ParseControllerState casts the heartbeat's door count
        /// straight to this type; a count other than 1, 2 or 4 gives a value with no name.
        /// </summary>
        public enum ControllerType
        {
            OneDoor = 1,
            TwoDoor = 2,
            FourDoor = 4
        }
        #endregion

        #region Properties
        /// <summary>
        /// 1 Door, 2 Door, 4 Door
        /// </summary>
        public ControllerType ControllerDoorCount { get; private set; }

        /// <summary>
        /// Is the TCP Server/listener running
        /// </summary>
        internal bool IsRunning { get; private set; }

        /// <summary>
        /// Identity of the access controller
        /// </summary>
        public int ControllerID { get; set; }

        /// <summary>
        /// Configurable controller address 0-15 for 485Net
        /// </summary>
        public byte ControllerAddress { get; set; }

        /// <summary>
        /// Version Number
        /// </summary>
        public byte Version { get; private set; }

        /// <summary>
        /// OEM Code
        /// </summary>
        public string OemCode { get; private set; }

        /// <summary>
        /// Functions reported
        /// </summary>
        public ControllerFunctions Functions { get; private set; }

        /// <summary>
        /// True if a heartbeat has been received
        /// </summary>
        public bool IsAlive { get; set; }

        /// <summary>
        /// True if connected
        /// </summary>
        public bool IsConnected { get; private set; }
        #endregion

        #region Client Information

        /// <summary>
        /// Set only by Initialise, so it is null until Connect has run; the send path reconnects to
        /// it and the acknowledgement log lines print it.
        /// </summary>
        internal IPEndPoint EndPoint { get; private set; }
        public IPAddress IP { get; private set; }
        public int Port { get; private set; }
        #endregion

        #region Events
        /// <summary>
        /// Raised from SendBatchCards after each accepted chunk, on the task that method runs on.
        /// </summary>
        public event EventHandler<BatchCountEventResponse> BatchCardUploadStatus;
        public event EventHandler<bool> BatchCardUploadComplete;
        public event EventHandler<AlarmEventResponse> AlarmEvent;
        public event EventHandler<CardSwipeEventResponse> CardSwipeEvent;
        public event EventHandler<CardStateEventResponse> CardStateEvent;
        public event EventHandler<HeartbeatResponse> Heartbeat;
        /// <summary>
        /// Raised from the listener when a swipe, alarm or heartbeat frame fails to parse, and from
        /// no other place in this class.
        /// </summary>
        public event EventHandler<SoltedexEventArgs<string>> Error;

        /// <summary>
        /// Each raiser copies the delegate into a local first, so a handler removed on another
        /// thread between the null check and the call cannot cause a null reference. Handlers run
        /// synchronously on the caller's thread, which for the frame events is the listener loop.
        /// </summary>
        protected virtual void OnBatchCardUploadStatus(BatchCountEventResponse e)
        {
            EventHandler<BatchCountEventResponse> handler = BatchCardUploadStatus;
            handler?.Invoke(this, e);
        }

        protected virtual void OnBatchCardUploadComplete(bool e)
        {
            EventHandler<bool> handler = BatchCardUploadComplete;
            handler?.Invoke(this, e);
        }

        protected virtual void OnAlarmEvent(AlarmEventResponse e)
        {
            EventHandler<AlarmEventResponse> handler = AlarmEvent;
            handler?.Invoke(this, e);
        }

        protected virtual void OnCardSwipeEvent(CardSwipeEventResponse e)
        {
            EventHandler<CardSwipeEventResponse> handler = CardSwipeEvent;
            handler?.Invoke(this, e);
        }

        protected virtual void OnCardStateEvent(CardStateEventResponse e)
        {
            EventHandler<CardStateEventResponse> handler = CardStateEvent;
            handler?.Invoke(this, e);
        }

        protected virtual void OnHeartbeat(HeartbeatResponse e)
        {
            EventHandler<HeartbeatResponse> handler = Heartbeat;
            handler?.Invoke(this, e);
        }

        protected virtual void OnError(SoltedexEventArgs<string> e)
        {
            EventHandler<SoltedexEventArgs<string>> handler = Error;
            handler?.Invoke(this, e);
        }

        #endregion

        #region Inbound respose holding bay
        /// <summary>
        /// Replies to sent instructions waiting to be claimed. The list itself is the lock object;
        /// the listener adds under it, and ResponseFrame and SendInstructionWithResponse search and
        /// remove under it.
        /// </summary>
        List<Frame> listResponseFrames = new List<Frame>();
        #endregion

        #region Constructor
        /// <summary>
        /// Only stores the endpoint and address; nothing connects until Connect. The address is
        /// written into byte 3 of every instruction sent.
        /// </summary>
        public IControllerV2(IPEndPoint remoteEndPoint, byte address = 0)
        {
            IP = remoteEndPoint.Address;
            Port = remoteEndPoint.Port;
            ControllerAddress = address;
        }
        #endregion

        #region Connection
        /// <summary>
        /// async void, so callers cannot await it or see its errors: Connect returns before the
        /// connection attempt ends, and any exception is swallowed here.
        /// </summary>
        private async void Initialise(IPAddress ip, int port)
        {
            try
            {
                // A missing address or a port below 1 ends the attempt without touching the
                // existing client.
                if (ip == null || port < 1)
                {
                    return;
                }
                await Task.Run(() =>
                {
                    try
                    {
                        // Any earlier socket is closed before being replaced, so only one
                        // connection is held; errors from closing are ignored.
                        if (client != null)
                        {
                            if (client != null && client.Connected)
                            {
                                client.Close();
                            }

                        }
                    }
                    catch (Exception ex)
                    {

                    }
                    // EndPoint is set before the connect, so SendInstructionWithResponse can later
                    // reconnect to the same endpoint.
                    EndPoint = new IPEndPoint(ip, port);
                    client = new TcpClient();
                    // Waits at most one second for the connect; on timeout the client stays
                    // unconnected, OnConnected does nothing and no listener starts.
                    client.BeginConnect(ip, port, null, null).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(1));
                });
                // Runs after the connect wait whether it succeeded or not.
                OnConnected();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Returns at once; Initialise opens the socket and starts the listener in the background.
        /// </summary>
        public void Connect()
        {
            Initialise(IP, Port);
        }

        private void OnConnected()
        {
            try
            {
                // The stream is taken and the listener started only for a live socket.
                if (client.Connected)
                {
                    nwStream = client.GetStream();
                    StartTcpServer();
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Order matters: the listener must stop before the socket closes, so IsRunning is cleared
        /// first and the method waits for the loop to report that it has finished.
        /// </summary>
        private async Task Dispose()
        {
            try
            {
                StopTcpServer();
                // IsConnected is set true only when frame data arrives, so if none ever did, the
                // wait below is skipped after this first second.
                await Task.Delay(1000);
                // IsConnected goes false once the listener has ended, whether IsRunning was
                // cleared, the socket closed or an exception stopped it.
                while (IsConnected)
                {
                    //wait for server to exit
                    await Task.Delay(1000);
                }
                if (client != null)
                {
                    try
                    {
                        if (client != null)
                        {
                            if (client != null && client.Connected)
                            {
                                client.Close();
                            }

                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
            catch (Exception ex) { }
        }


        /// <summary>
        /// async void: returns before the listener has stopped and the socket is closed.
        /// </summary>
        public async void Disconnect()
        {
            await Dispose();
        }

        /// <summary>
        ///Sends a command and waits for a response but retries if no response is heard
        /// </summary>
        /// <param name="function"></param>
        /// <returns></returns>
        public async Task<Payload> SendInstruction(Payload function)
        {
            try
            {
                // Up to six attempts, for retries 0 to 5. Each waits about 6.2 seconds inside
                // ResponseFrame, with 100 ms between attempts.
                int retries = 0;

                while (true)
                {
                    if (retries > 5)
                    {
                        // Gives up by returning the request itself; callers tell failure from
                        // success by a null Response.
                        return function;
                    }

                    Payload response = await SendInstructionWithResponse(function);
                    if (response.Response != null)
                    {
                        retries = 0;
                        return response;
                    }
                    retries++;

                    await Task.Delay(100);
                }

            }
            catch (Exception ex)
            {
                // Also covers use before Connect: SendInstructionWithResponse throws on the null
                // client, and the request comes back with no Response.
                return function;
            }
        }

        /// <summary>
        /// Sends a command and waits for a response
        /// </summary>
        /// <param name="function"></param>
        /// <returns></returns>
        private async Task<Payload> SendInstructionWithResponse(Payload function)
        {
            // Initialise is not awaited, so this attempt goes on with the current stream while the
            // reconnect runs in the background.
            if (!client.Connected)
            {
                Initialise(EndPoint.Address, EndPoint.Port);
            }

            try
            {
                // The bytes are changed in place: byte 3 takes ControllerAddress and the
                // second-last byte takes the checksum, with the last byte left as it is.
                byte[] instruction = function.Data;
                instruction[3] = ControllerAddress; //Set the controller address in the sent packet
                instruction[instruction.Length - 2] = Instruction.CalculateChecksum(instruction); //set the checksum

                nwStream.Write(instruction, 0, instruction.Length); //Send the instruction
                // Reply matching uses only the command byte (2) and the door byte (4); the
                // tracking byte and address passed here do not enter the search.
                int index = await ResponseFrame((Instruction.InstructionLookup)function.Data[2], function.Data[1], ControllerAddress, function.Data[4]);
                if (index > -1)
                {
                    // The matched frame is removed so the same reply cannot satisfy a later
                    // request. It is found again under the lock, as another sender may have
                    // taken a frame since.
                    lock (listResponseFrames)
                    {
                        index = listResponseFrames.FindIndex(x => (Instruction.InstructionLookup)x.Instruction == (Instruction.InstructionLookup)function.Data[2] && x.OrganisedData.Door == function.Data[4]);
                        if (index > -1)
                        {
                            function.Response = listResponseFrames[index];
                            listResponseFrames.RemoveAt(index);
                        }
                    }
                }
                // On timeout function.Response is left as it was, which SendInstruction takes as
                // no reply.
                return function;
            }
            catch (Exception ex)
            {
                return function;
            }

        }

        /// <summary>
        /// Polls listResponseFrames every 100 ms and returns the index of the first frame with this
        /// command and door, or -1. The loop stops after the check where retries passes 60, which
        /// is 62 checks or about 6.2 seconds. The index is only a hint, since the caller searches
        /// again under the lock.
        /// </summary>
        private async Task<int> ResponseFrame(Instruction.InstructionLookup cmd, byte trackingByte, byte address, byte door)
        {
            int index = -1;
            bool exit = false;
            int retries = 0;
            await Task.Run(async () =>
            {
                while (!exit)
                {
                    lock (listResponseFrames)
                    {
                        index = listResponseFrames.FindIndex(x => (Instruction.InstructionLookup)x.Instruction == cmd && x.OrganisedData.Door == door);
                    }
                    if (index > -1 || retries > 60)
                    {
                        exit = true;
                    }
                    // The delay runs even after a match, so a found reply is returned about 100 ms
                    // later.
                    await Task.Delay(100);
                    retries++;
                }
            });
            return index;
        }

        #endregion

        #region Instruction


        #region Server


        /// <summary>
        /// IsRunning must be set before the loop starts, since the loop exits as soon as it reads
        /// false.
        /// </summary>
        private void StartTcpServer()
        {
            IsRunning = true;
            // The task is not kept; the end of the loop is seen only through IsConnected.
            Task.Run(() => { TcpListeningThreadAsync(); });
        }

        /// <summary>
        /// Only asks the loop to stop; it ends on its next pass, and Dispose waits for that.
        /// </summary>
        private void StopTcpServer()
        {
            IsRunning = false;
        }

        /// <summary>
        /// Restarts the connection: Disconnect, a one-second pause, then Connect.
        /// </summary>
        private async void _network_OnError(object sender, SoltedexEventArgs<string> e)
        {
            Disconnect();
            await Task.Delay(1000);
            Connect();
        }

        /// <summary>
        /// Two upper-case hex digits per byte, in array order; for example {0x00, 0x00, 0x30, 0x39}
        /// gives "00003039".
        /// </summary>
        static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
            {
                hex.AppendFormat("{0:X2}", b);
            }

            return hex.ToString();
        }

        /// <summary>
        /// Runs until IsRunning is cleared, the socket drops or an exception occurs, and sets
        /// IsConnected false on each of these exits. Each pass polls Available every 10 ms, appends
        /// what is read to listBuffer, decodes every whole frame, then dispatches the frames in
        /// order. Frame layout as read: 0x02 at byte 0, then tracking byte 1, command 2, address 3,
        /// door 4, and bytes 5 and 6 with byte 6 used as the data length. That many data bytes
        /// follow, then the checksum and an end byte.
        /// </summary>
        private async void TcpListeningThreadAsync()
        {

            try
            {
                // Holds the frames decoded in one pass; the dispatch loop below empties it, so
                // each pass starts with it empty.
                List<Frame> response = new List<Frame>();
                List<byte> listBuffer = new List<byte>();


                while (IsRunning)
                {
                    byte[] readBuffer = new byte[2048];

                    if (client == null || !client.Connected)
                    {
                        IsConnected = false;
                        return;
                    }

                    // With nothing to read, the loop sleeps 10 ms instead of blocking in Read, so
                    // a cleared IsRunning is seen within one pass.
                    if (client.Connected && client.Available < 1)
                    {
                        await Task.Delay(10);
                    }
                    else if (client.Connected && client.Available > 0)
                    {
                        // Read may return part of a frame or several frames; listBuffer carries
                        // the rest over to later passes.
                        int numberOfBytesRead = nwStream.Read(readBuffer, 0, readBuffer.Length);
                        byte[] received = new byte[numberOfBytesRead];
                        for (int i = 0; i < numberOfBytesRead; i++)
                        {
                            received[i] = readBuffer[i];
                        }
                        listBuffer.AddRange(received);
                        // Bytes ahead of the next 0x02 are dropped, so a read that arrives out of
                        // step with frame starts is consumed. Decoding starts once the buffer
                        // holds more than the 7-byte header.
                        int start = listBuffer.IndexOf(0x02);
                        listBuffer.RemoveRange(0, start > -1 ? start : listBuffer.Count);
                        if (listBuffer.Count > 7)
                        {
                            //Create a frame
                            IsConnected = true;

                            // Index into response of the frame being filled; it matches
                            // response.Count - 1 because response started this pass empty.
                            int resIndex = 0;

                            // Only whole frames are taken; one cut off by the end of a read
                            // stays in the buffer until the rest arrives.
                            while (listBuffer.Count > 7 && listBuffer.Count >= 9 + listBuffer[6])
                            {
                                List<byte> rawFrame = new List<byte>();
                                // Worked size: with byte 6 = 14, the loop needs 9 + 14 = 23 bytes,
                                // made of 7 header bytes, 14 data bytes, the checksum and the end
                                // byte.
                                response.Add(new Frame() { Header = listBuffer.GetRange(0, 7).ToArray() });
                                rawFrame.AddRange(listBuffer.GetRange(0, 7).ToArray());
                                listBuffer.RemoveRange(0, 7);

                                // Given the loop condition, at least the data length plus 2 bytes
                                // remain after the header, so this check and the one below always
                                // pass here.
                                if (listBuffer.Count > response[resIndex].Header.Last())
                                {
                                    response[resIndex].Data = listBuffer.GetRange(0, response[resIndex].Header.Last()).ToArray();
                                    rawFrame.AddRange(listBuffer.GetRange(0, response[resIndex].Header.Last()).ToArray());
                                    listBuffer.RemoveRange(0, response[resIndex].Header.Last());
                                    // Checksum and end byte.
                                    if (listBuffer.Count > 1)
                                    {
                                        response[resIndex].Trailer = listBuffer.GetRange(0, 2).ToArray();
                                        rawFrame.AddRange(listBuffer.GetRange(0, 2).ToArray());
                                        listBuffer.RemoveRange(0, 2);

                                        // Header bytes are copied into named fields; the end byte
                                        // is kept only in Trailer and RawFrame.
                                        response[resIndex].OrganisedData = new Frame.Structure()
                                        {
                                            Random = response[resIndex].Header[1],
                                            Command = response[resIndex].Header[2],
                                            Address = response[resIndex].Header[3],
                                            Door = response[resIndex].Header[4],
                                            LengthL = response[resIndex].Header[5],
                                            LengthH = response[resIndex].Header[6],
                                            Data = response[resIndex].Data,
                                            Checksum = response[resIndex].Trailer[0]
                                        };
                                        // The checksum is computed over the whole raw frame,
                                        // including the received checksum and end byte, and
                                        // compared with the received checksum. Frames that fail
                                        // are dropped in the dispatch loop.
                                        response[resIndex].isVerified = Instruction.CalculateChecksum(rawFrame.ToArray()) == response[resIndex].OrganisedData.Checksum;
                                        response[resIndex].RawFrame = rawFrame.ToArray();
                                        response[resIndex].Instruction = (Instruction.InstructionLookup)response[resIndex].OrganisedData.Command;
                                    }

                                }
                                resIndex++;

                            }
                            while (response.Count > 0)
                            {
                                Frame frame = response[0];
                                if (frame.isVerified)
                                {
                                    switch (frame.OrganisedData.Command)
                                    {
                                        // For card state, swipe and alarm frames the
                                        // acknowledgement is sent before parsing, so the
                                        // controller gets it even when parsing throws. A throw
                                        // from parsing or from an event handler drops the frame;
                                        // swipe and alarm also raise Error, card state does not.
                                        case (byte)Instruction.InstructionLookup.CARD_STATE:
                                            try
                                            {
                                                AckState(frame, nwStream);
                                                ParseCardStateRecord(new SoltedexEventArgs<Frame>(frame));
                                                response.RemoveAt(0);
                                                continue;
                                            }
                                            catch (Exception ex)
                                            {
                                                response.RemoveAt(0);
                                            }
                                            break;

                                        case (byte)Instruction.InstructionLookup.CARD_SWIPE:
                                            try
                                            {
                                                AckSwipe(frame, nwStream);
                                                ParseCardSwipeRecord(new SoltedexEventArgs<Frame>(frame));
                                                response.RemoveAt(0);
                                                continue;
                                            }
                                            catch (Exception ex)
                                            {
                                                response.RemoveAt(0);
                                                OnError(new SoltedexEventArgs<string>("Swipe Card Status: " + ex.Message));

                                            }
                                            break;

                                        case (byte)Instruction.InstructionLookup.ALARM:
                                            try
                                            {
                                                AckAlarm(frame, nwStream);
                                                ParseAlarmRecord(new SoltedexEventArgs<Frame>(frame));
                                                response.RemoveAt(0);
                                                continue;
                                            }
                                            catch (Exception ex)
                                            {
                                                response.RemoveAt(0);
                                                OnError(new SoltedexEventArgs<string>("Alarm Status: " + ex.Message));
                                            }
                                            break;

                                        case (byte)Instruction.InstructionLookup.HEARTBEAT:
                                            try
                                            {
                                                // Removed before the acknowledgement, unlike the
                                                // cases above, so the catch below needs no removal
                                                // of its own.
                                                response.RemoveAt(0);
                                                AckHeartbeat(frame, nwStream);
                                                ParseControllerState(new SoltedexEventArgs<Frame>(frame));
                                                continue;
                                            }
                                            catch (Exception ex)
                                            {
                                                OnError(new SoltedexEventArgs<string>("Heartbeat: " + ex.Message));
                                            }
                                            break;
                                        // Any other verified frame is taken as a reply to a sent
                                        // instruction. It stays in listResponseFrames until a
                                        // request with the same command and door claims it.
                                        default:
                                            lock (listResponseFrames)
                                            {
                                                listResponseFrames.Add(frame);
                                            }
                                            // A byte 6 of 1 means a one-byte payload; 0x06 sets
                                            // Acknowledged true, 0x15 sets it false, and any other
                                            // value leaves it unset. Frame is a reference type, so
                                            // this change is seen through the list entry added
                                            // above.
                                            if (frame.OrganisedData.LengthH == 1)
                                            {
                                                if (frame.OrganisedData.Data[0] == 0x06)
                                                {
                                                    frame.Acknowledged = true;
                                                }
                                                else if (frame.OrganisedData.Data[0] == 0x15)
                                                {
                                                    frame.Acknowledged = false;
                                                }
                                            }
                                            response.RemoveAt(0);
                                            break;
                                    }

                                }
                                else
                                {
                                    // Frames that fail the checksum get no acknowledgement and no
                                    // event.
                                    response.RemoveAt(0);
                                }

                            }


                        }

                    }
                }
                // Stopped through IsRunning: Dispose waits for this before closing the socket.
                IsConnected = false;

            }
            catch (Exception ex)
            {
                // Any exception ends the loop for good; nothing here restarts it.
                IsConnected = false;

            }

        }



        /// <summary>
        /// Heartbeat reply: an 11-byte frame that echoes bytes 1 to 4 of the received frame
        /// (tracking, command, address, door). Bytes 5 to 8 are 0x02 and zeros, the checksum goes
        /// in the second-last slot and 0x03 is last. Write errors are swallowed, and Acknowledged
        /// then stays unchanged.
        /// </summary>
        private Frame AckHeartbeat(Frame frame, NetworkStream stream)
        {
            try
            {
                byte[] curResponse = new byte[11] { 0x02, frame.RawFrame[1], frame.RawFrame[2], frame.RawFrame[3], frame.RawFrame[4], 0x02, 0x00, 0x00, 0x00, 0, 0x03 };
                // The checksum slot is still 0 when CalculateChecksum runs over the whole array,
                // as in the other acknowledgements.
                curResponse[curResponse.Length - 2] = Instruction.CalculateChecksum(curResponse);
                System.Console.WriteLine(string.Format("{0} - Sending Heartbeat Acknowledgement", EndPoint));
                stream.Write(curResponse, 0, curResponse.Length);
                frame.Acknowledged = true;
            }
            catch
            {

            }
            return frame;
        }

        /// <summary>
        /// Alarm, swipe and card state replies share one 10-byte form. Bytes 1 to 4 are echoed,
        /// bytes 5 and 6 are 0x01 and 0x00, one data byte carries the record serial, then come the
        /// checksum and 0x03.
        /// </summary>
        private Frame AckAlarm(Frame frame, NetworkStream stream)
        {
            try
            {
                // Data[9] is the byte ParseAlarmRecord reads as the record serial; a frame with
                // fewer than 10 data bytes throws here, and the catch below skips the reply.
                byte serial = frame.Data[9];
                byte[] curResponse = new byte[10] { 0x02, frame.RawFrame[1], frame.RawFrame[2], frame.RawFrame[3], frame.RawFrame[4], 0x01, 0x00, serial, 0, 0x03 };
                curResponse[curResponse.Length - 2] = Instruction.CalculateChecksum(curResponse);
                System.Console.WriteLine(string.Format("{0} - Sending Alarm Acknowledgement", EndPoint));
                stream.Write(curResponse, 0, curResponse.Length);
                frame.Acknowledged = true;
            }
            catch
            {

            }
            return frame;
        }

        private Frame AckSwipe(Frame frame, NetworkStream stream)
        {
            try
            {
                // Data[13] is the swipe record serial in ParseCardSwipeRecord, so swipe frames
                // need at least 14 data bytes.
                byte serial = frame.Data[13];
                byte[] curResponse = new byte[10] { 0x02, frame.RawFrame[1], frame.RawFrame[2], frame.RawFrame[3], frame.RawFrame[4], 0x01, 0x00, serial, 0, 0x03 };
                curResponse[curResponse.Length - 2] = Instruction.CalculateChecksum(curResponse);
                System.Console.WriteLine(string.Format("{0} - Sending Card Swipe Acknowledgement", EndPoint));
                stream.Write(curResponse, 0, curResponse.Length);
                frame.Acknowledged = true;
            }
            catch
            {

            }
            return frame;
        }

        private Frame AckState(Frame frame, NetworkStream stream)
        {
            try
            {
                // Data[3] is the record serial in ParseCardStateRecord.
                byte serial = frame.Data[3];
                byte[] curResponse = new byte[10] { 0x02, frame.RawFrame[1], frame.RawFrame[2], frame.RawFrame[3], frame.RawFrame[4], 0x01, 0x00, serial, 0, 0x03 };
                curResponse[curResponse.Length - 2] = Instruction.CalculateChecksum(curResponse);
                System.Console.WriteLine(string.Format("{0} - Sending Card State Acknowledgement", EndPoint));
                stream.Write(curResponse, 0, curResponse.Length);
                frame.Acknowledged = true;
            }
            catch
            {

            }
            return frame;
        }

        #endregion

        #region Batch
        /// <summary>
        /// Send a batch list of cards
        /// </summary>
        /// <param name="cards"></param>
        public async Task<bool> SendBatchCards(List<Instruction.CardDetails> cards, CancellationTokenSource cts)
        {
            // Works on a copy, so the caller's list is not changed as chunks are removed.
            List<Instruction.CardDetails> tempCards = new List<Instruction.CardDetails>();
            tempCards.AddRange(cards);
            // instructionCount is the chunk number and cardPosition the 1-based position of the
            // chunk's first card. For example, 250 cards with MaxBatchCardUpload 100 go as chunks
            // of 100, 100 and 50, at positions 1, 101 and 201, with counts 1, 2 and 3.
            int instructionCount = 1;
            int cardPosition = 1;
            int retries = 0;
            return await Task.Run(async () =>
             {
                 while (tempCards.Count > 0)
                 {
                     try
                     {
                         // Cancellation is checked only between chunks; a send already under way
                         // runs to its end, and the upload then reports false.
                         if (cts.IsCancellationRequested)
                         {
                             break;
                         }
                         // retries counts failed SendInstruction calls in a row, each of which
                         // already made up to six attempts; the fourth failure ends the upload.
                         if (retries > 3)
                         {
                             OnBatchCardUploadComplete(false);
                             return false;
                         }
                         // Functions is null until a heartbeat has been parsed; the exception that
                         // follows is caught below, and the upload reports false.
                         int maxUpload = Functions.MaxBatchCardUpload;
                         List<Instruction.CardDetails> workingSet = tempCards.Take(maxUpload).ToList();
                         Payload request = Instruction.BatchAddCards(workingSet, this, cardPosition, instructionCount);
                         Payload response = await SendInstruction(request);
                         if (response.Response != null)
                         {
                             // Uploaded is taken from the last data byte of the reply.
                             OnBatchCardUploadStatus(new BatchCountEventResponse()
                             {
                                 Uploaded = response.Response.OrganisedData.Data.Last(),
                                 ControllerID = this.ControllerID
                             });
                             retries = 0;
                             cardPosition += workingSet.Count;
                             instructionCount++;
                             // The last chunk may be shorter than maxUpload, so whatever is left
                             // is removed instead.
                             if (tempCards.Count >= maxUpload)
                             {
                                 tempCards.RemoveRange(0, maxUpload);
                             }
                             else
                             {
                                 tempCards.RemoveRange(0, tempCards.Count);
                             }
                         }
                         else
                         {
                             retries++;
                             await Task.Delay(100);
                         }
                     }
                     catch (Exception ex)
                     {
                         OnBatchCardUploadComplete(false);
                         return false;
                     }
                 }
                 // An empty input list skips the loop and reports true; leaving the loop through
                 // cancellation reports false.
                 if (tempCards.Count == 0)
                 {
                     OnBatchCardUploadComplete(true);
                     return true;
                 }
                 else
                 {
                     OnBatchCardUploadComplete(false);
                     return false;
                 }
             });
        }


        /// <summary>
        /// Progress payload for BatchCardUploadStatus.
        /// </summary>
        public class BatchCountEventResponse
        {
            public int Uploaded { get; set; }

            public int ControllerID { get; set; }
        }
        #endregion

        #region ParsingEvents
        /// <summary>
        /// Payload of the Heartbeat event; ControllerFunctions is the same object stored in
        /// Functions.
        /// </summary>
        public class HeartbeatResponse
        {
            public int ControllerID { get; set; }
            public DateTime Time { get; set; }
            public ControllerFunctions ControllerFunctions { get; set; }
        }

        /// <summary>
        /// Built by ParseCardSwipeRecord from one swipe frame; EventsToFollow copies the frame's
        /// records-to-follow byte.
        /// </summary>
        public class CardSwipeEventResponse
        {
            public DateTime Time { get; set; }

            public int ControllerID { get; set; }

            public int CardNumber { get; set; }

            public int DoorNumber { get; set; }

            public int EventID { get; set; }

            public int EventsToFollow { get; set; }


        }

        /// <summary>
        /// Built by ParseCardStateRecord; State is true for any nonzero state byte.
        /// </summary>
        public class CardStateEventResponse
        {
            public int ControllerID { get; set; }
            public int CardID { get; set; }
            public bool State { get; set; }
            public int EventsToFollow { get; set; }
        }

        /// <summary>
        /// Built by ParseAlarmRecord from one alarm frame.
        /// </summary>
        public class AlarmEventResponse
        {
            public DateTime Time { get; set; }

            public int ControllerID { get; set; }

            public int DoorNumber { get; set; }

            public int EventID { get; set; }

            public int EventsToFollow { get; set; }
        }

        /// <summary>
        /// Filled only by ParseControllerState from each heartbeat; the setters are internal, so
        /// outside code can only read it. The three lists hold one entry per door, in door order.
        /// </summary>
        public class ControllerFunctions
        {
            public int MaxBatchCardUpload { get; internal set; }
            public int DoorCount { get; internal set; }
            public bool NameFunction { get; internal set; }
            public bool CardValidity { get; internal set; }
            public bool PinHas4Bytes { get; internal set; }
            public bool CardOrPin { get; internal set; }
            public bool DoorMonitoring { get; internal set; }
            public List<DoorContactEnum> DoorContactState { get; internal set; }
            public List<DoorLockEnum> DoorLockState { get; internal set; }
            public List<DoorRelayEnum> DoorRelayState { get; internal set; }
        }
        #endregion

        #region Parsing Status
        //Parsing Events

        private void ParseCardStateRecord(SoltedexEventArgs<Frame> e)
        {
            StringBuilder sb = new StringBuilder();

            // Card ID is a little-endian 16-bit value: Data[0] = 0x34 and Data[1] = 0x12 give
            // 0x1234 = 4660.
            int cardid = (e.Item.Data[0] + e.Item.Data[1] * 256);
            // Convert.ToBoolean on a byte gives true for any nonzero value.
            bool cardState = Convert.ToBoolean(e.Item.Data[2]);
            byte logSerial = e.Item.Data[3];
            byte recordsToFollow = e.Item.Data[4];
            sb.AppendLine("Anti-Pass Status");
            sb.AppendLine("\tCard ID: " + cardid.ToString());
            sb.AppendLine("\tCard State: " + cardState.ToString());
            sb.AppendLine("\tRecord Serial: " + logSerial.ToString());
            sb.AppendLine("\tRecords To Follow: " + recordsToFollow.ToString());
            OnCardStateEvent(new CardStateEventResponse()
            {
                ControllerID = this.ControllerID,
                CardID = cardid,
                State = cardState,
                EventsToFollow = recordsToFollow
            });
        }
        private void ParseCardSwipeRecord(SoltedexEventArgs<Frame> e)
        {
            StringBuilder sb = new StringBuilder();
            // Data[0] to Data[3] hold the card number, least significant byte first; reversing
            // them, writing hex and parsing base 16 gives its value. For example, 0x39, 0x30,
            // 0x00, 0x00 give "00003039" = 12345. All four bytes 0xFF give -1, as base-16
            // Convert.ToInt32 reads the top bit as a sign.
            int cardnumber = Convert.ToInt32(ByteArrayToString(new Byte[] { e.Item.Data[3], e.Item.Data[2], e.Item.Data[1], e.Item.Data[0] }), 16);
            // Timestamp bytes run second, minute, hour, day, month, year from Data[4] to Data[9],
            // with the year counted from 2000. An impossible date throws, and the dispatch loop
            // drops the frame.
            DateTime eventtime = new DateTime(2000 + e.Item.Data[9], e.Item.Data[8], e.Item.Data[7], e.Item.Data[6], e.Item.Data[5], e.Item.Data[4]);
            // Bytes 10 to 13 are event ID, door, records to follow and record serial; the serial
            // is also what AckSwipe echoes.
            byte eventID = e.Item.Data[10];
            byte doorNumber = e.Item.Data[11];
            byte recordsToFollow = e.Item.Data[12];
            byte serial = e.Item.Data[13];
            sb.AppendLine("Card Swipe: " + eventtime.ToString("d/MM/yyyy h:mm:ss"));
            sb.AppendLine("\tDoor: " + doorNumber.ToString());
            sb.AppendLine("\t Card#: " + cardnumber.ToString() + " ---> " + eventID.ToString());
            sb.AppendLine("\tRecord Serial: " + serial.ToString());
            sb.AppendLine("\tRecords To Follow: " + recordsToFollow.ToString());

            OnCardSwipeEvent(new CardSwipeEventResponse()
            {
                CardNumber = cardnumber,
                ControllerID = this.ControllerID,
                DoorNumber = doorNumber,
                EventID = eventID,
                Time = eventtime,
                EventsToFollow = recordsToFollow
            });
        }
        private void ParseAlarmRecord(SoltedexEventArgs<Frame> e)
        {

            StringBuilder sb = new StringBuilder();
            // Data[0] to Data[5] hold second, minute, hour, day, month and year since 2000, the
            // same order as in swipe frames but starting at byte 0. Bytes 6 to 9 then carry event,
            // door, records to follow and serial.
            DateTime eventtime = new DateTime(2000 + e.Item.Data[5], e.Item.Data[4], e.Item.Data[3], e.Item.Data[2], e.Item.Data[1], e.Item.Data[0]);
            byte eventID = e.Item.Data[6];
            byte doorNumber = e.Item.Data[7];
            byte recordsToFollow = e.Item.Data[8];
            byte serial = e.Item.Data[9];
            sb.AppendLine("Alarm Status: " + eventtime.ToString("d/MM/yyyy h:mm:ss"));
            sb.AppendLine("\tDoor: " + doorNumber.ToString());
            sb.AppendLine("\tEvent# " + eventID.ToString());
            sb.AppendLine("\tRecord Serial: " + serial.ToString());
            sb.AppendLine("\tRecords To Follow: " + recordsToFollow.ToString());

            OnAlarmEvent(new AlarmEventResponse()
            {
                ControllerID = this.ControllerID,
                DoorNumber = doorNumber,
                EventID = eventID,
                Time = eventtime,
                EventsToFollow = recordsToFollow
            });
        }

        /// <summary>
        /// Decodes a heartbeat into the controller clock, door states, batch size limit, feature
        /// flags, door count and relay states. It replaces Functions and ControllerDoorCount, then
        /// raises Heartbeat. Bytes 0 and 9 are not read.
        /// </summary>
        private void ParseControllerState(SoltedexEventArgs<Frame> e)
        {
            StringBuilder sb = new StringBuilder();
            // Here the date runs forward: Data[1] is the year since 2000, then month, day, hour,
            // minute and second in Data[2] to Data[6].
            DateTime eventtime = new DateTime(2000 + e.Item.Data[1], e.Item.Data[2], e.Item.Data[3], e.Item.Data[4], e.Item.Data[5], e.Item.Data[6]);
            byte doorStateByte = e.Item.Data[7];
            byte maxBatchCardUpload = e.Item.Data[8];
            // Feature bits by position: 0 card validity, 1 customer code (added to the text only,
            // not stored), 3 name function, 4 four-byte PIN, 5 card or PIN. The other bits are not
            // read.
            byte functionByte = e.Item.Data[10];
            byte noOfDoors = e.Item.Data[11];

            // Bits are read least significant first. In doorStateByte, bits 0 to 3 are door
            // contacts and bits 4 to 7 are lock state, so at most 4 doors can be read. A larger
            // door count indexes past the array and throws.
            var doorStateBitArray = new System.Collections.BitArray(new int[] { doorStateByte }) { Length = 8 };
            bool[] doorStateBits = new bool[doorStateBitArray.Count];
            doorStateBitArray.CopyTo(doorStateBits, 0);

            var functionBitArray = new System.Collections.BitArray(new int[] { functionByte }) { Length = 8 };
            bool[] functionBits = new bool[functionBitArray.Count];
            functionBitArray.CopyTo(functionBits, 0);
            sb.AppendLine("\nAccess Controller Heartbeat: " + eventtime.ToString("d/MM/yyyy h:mm:ss"));
            sb.AppendLine("    ========================");
            sb.AppendLine("\tController Door Count: " + noOfDoors.ToString());
            sb.AppendLine(string.Format("\tMax Batch Card Upload {0}", maxBatchCardUpload));


            if (functionBits[0])
            {
                sb.AppendLine("\tCard Validity");
            }
            if (functionBits[1])
            {
                sb.AppendLine("\tCustomer Code");
            }

            if (functionBits[3])
            {
                sb.AppendLine("\tName Function");
            }
            if (functionBits[4])
            {
                sb.AppendLine("\tPIN has 4 bytes");
            }
            if (functionBits[5])
            {
                sb.AppendLine("\tCard or PIN");
            }

            sb.AppendLine("    -----------------------");
            // A new object replaces Functions on every heartbeat, so references taken earlier keep
            // the older values.
            Functions = new ControllerFunctions
            {
                DoorCount = noOfDoors,
                MaxBatchCardUpload = maxBatchCardUpload,
                CardValidity = functionBits[0],
                NameFunction = functionBits[3],
                PinHas4Bytes = functionBits[4],
                CardOrPin = functionBits[5],
                DoorContactState = new List<DoorContactEnum>(),
                DoorRelayState = new List<DoorRelayEnum>(),
                DoorLockState = new List<DoorLockEnum>()
            };

            // Worked example: doorStateByte 0x31 with 2 doors sets bit 0 and bits 4 and 5. That
            // gives doors 1 and 2 Locked, door 1 contact Open and door 2 contact Closed.
            for (int i = 0; i < noOfDoors; i++)
            {
                sb.AppendLine("\tDoor " + (i + 1).ToString() + " State: " + (doorStateBits[i + 4] ? "Locked" : "Unlocked"));
                Functions.DoorLockState.Add(doorStateBits[i + 4]? DoorLockEnum.Locked : DoorLockEnum.Unlocked );
            }
            sb.AppendLine("    -----------------------");
            for (int i = 0; i < noOfDoors; i++)
            {
                sb.AppendLine(string.Format("\tDoor Contact {0}: {1}", i + 1, doorStateBits[i] ? "Open" : "Closed"));
                Functions.DoorContactState.Add(doorStateBits[i] ? DoorContactEnum.Open : DoorContactEnum.Closed);
            }

            sb.AppendLine("    -----------------------");
            //get the relay state
            var relaybits = new System.Collections.BitArray(new int[] { e.Item.Data[12] }) { Length = 8 };
            bool[] stateOfRelayByte = new bool[relaybits.Count];
            relaybits.CopyTo(stateOfRelayByte, 0);
            // Bit i of Data[12], least significant first, is the relay of door i + 1.
            for (int i = 0; i < noOfDoors; i++)
            {
                sb.AppendLine(string.Format("\tDoor Relay {0}: {1}", i + 1, stateOfRelayByte[i] ? "Active" : "Off"));
                Functions.DoorRelayState.Add(stateOfRelayByte[i] ? DoorRelayEnum.Active : DoorRelayEnum.Inactive);
            }
            sb.AppendLine("    -----------------------");

            Functions.DoorMonitoring = true;

            // The door count byte is cast directly, so a count of 3 gives an enum value with no
            // name.
            ControllerDoorCount = (ControllerType)Functions.DoorCount;

            // The event fires only after Functions is fully filled, so handlers see the new
            // values.
            OnHeartbeat(new HeartbeatResponse()
            {
                ControllerID = this.ControllerID,
                Time = eventtime,
                ControllerFunctions = Functions
            });
        }



        #endregion
        #endregion

    }


}
