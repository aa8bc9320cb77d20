/*
 * Keeps one TCP connection to a lift controller, sends it command frames and pairs each one with
 * its reply. It also turns frames the controller sends on its own into acknowledgements and
 * events. Connect runs Initialise, which tries to connect for up to one second and then calls
 * OnConnected; if the socket is connected, OnConnected takes the stream and starts
 * TcpListeningThreadAsync on a worker task. The listening loop splits incoming bytes into frames
 * and checks each checksum. Card swipe, heartbeat, alarm and door-state frames are acknowledged
 * and parsed there; other verified frames are queued in listResponseFrames. SendInstruction polls
 * that queue by command code, and Disconnect clears IsRunning and waits for the loop to report
 * IsConnected false before closing the socket.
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
using System.Threading.Tasks;

namespace AccessControlLibrary.LiftController.Depricated
{
    public class ILiftControllerV2
    {
        #region Events
        public event EventHandler<RecordEventResponse> RecordEvent_Received;
        public event EventHandler<HeartbeatResponse> Heartbeat_Received;
        public event EventHandler<SoltedexEventArgs<string>> Error;
        public event EventHandler<SoltedexEventArgs<Frame>> Instruction_Response;
        #endregion

        #region Events Delegates
        /// <summary>
        /// Each raiser copies the delegate to a local first, so an unsubscribe on another thread
        /// between the null check and the call cannot leave a null to invoke. Handlers run
        /// synchronously on the listening loop's thread, so no further frame is read until they
        /// return.
        /// </summary>
        protected virtual void OnInstruction_Response(SoltedexEventArgs<Frame> e)
        {
            EventHandler<SoltedexEventArgs<Frame>> handler = Instruction_Response;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        protected virtual void OnRecordEvent(RecordEventResponse e)
        {
            EventHandler<RecordEventResponse> handler = RecordEvent_Received;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        protected virtual void OnHeartbeat(HeartbeatResponse e)
        {
            EventHandler<HeartbeatResponse> handler = Heartbeat_Received;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        protected virtual void OnError(SoltedexEventArgs<string> e)
        {
            EventHandler<SoltedexEventArgs<string>> handler = Error;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion


        /// <summary>
        /// Loop flag for TcpListeningThreadAsync: StartTcpServer sets it and StopTcpServer clears
        /// it. The loop checks it once per pass, so a stop takes effect within about 10 ms when
        /// idle, or after the current read and dispatch.
        /// </summary>
        internal bool IsRunning { get; private set; }

        public int LiftControllerID { get; set; }
        public byte ControllerAddress { get; set; }
        public bool IsAlive { get; set; }
        /// <summary>
        /// Set true by the listening loop once more than 7 bytes sit in its buffer, and false when
        /// that loop ends or finds the client disconnected. A successful connect alone does not set
        /// it, so Dispose's wait loop does not run until the controller has sent at least one
        /// frame.
        /// </summary>
        public bool IsConnected { get; private set; }
        /// <summary>
        /// Assigned only inside Initialise, so it is null until Connect has run.
        /// </summary>
        internal IPEndPoint EndPoint { get; private set; }
        internal TcpClient client;
        internal NetworkStream nwStream;



        public IPAddress IP { get; private set; }
        public int Port { get; private set; }

        /// <summary>
        /// Replies the listening loop could not treat as events, waiting to be claimed by a sender.
        /// The loop adds to it and senders remove from it, and every access in this class locks the
        /// list itself.
        /// </summary>
        List<Frame> listResponseFrames = new List<Frame>();

        /// <summary>
        /// Stores the target and the address byte that SendInstructionWithResponse writes into byte
        /// 3 of every instruction. It does not open a socket; Connect must be called first.
        /// </summary>
        public ILiftControllerV2(IPEndPoint remoteEndPoint, byte address = 0)
        {
            IP = remoteEndPoint.Address;
            Port = remoteEndPoint.Port;
            ControllerAddress = address;
        }
        /// <summary>
        /// As an async void method, it returns to the caller at its first await, so Connect returns
        /// before the socket exists. Exceptions end here silently, and a null IP or a port below 1
        /// does nothing.
        /// </summary>
        async void Initialise(IPAddress ip, int port)
        {
            try
            {
                //Check to ensure valid IP and Port
                if (ip == null || port < 1) return;

                // The blocking wait for the connect runs on a pool thread, so the caller's thread
                // is not held for up to one second.
                await Task.Run(() =>
                {
                    //Close socket if already open - not likely to ever happen
                    try
                    {
                        if (client != null && client?.Connected == true)
                        {
                            client.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    //Create new socket
                    EndPoint = new IPEndPoint(ip, port);
                    // A new TcpClient is made on every call. BeginConnect does not throw when the
                    // one-second wait runs out; OnConnected then finds Connected false and does
                    // nothing, so a failed attempt leaves no stream and no loop.
                    client = new TcpClient();

                    //Wait 1 Second for Connection
                    client.BeginConnect(ip, port, null, null).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(1));


                });

                //Wrap up socket and get stream if connected was succesful
                OnConnected();
            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Fire-and-forget: nothing waits for the connection to finish, and no error or event
        /// reports a failed attempt.
        /// </summary>
        public void Connect()
        {
            Initialise(IP, Port);
        }
        /// <summary>
        /// Reconnect sequence: tear down, pause one second, then connect again. Disconnect is
        /// itself async void, so the pause is the only spacing between the two steps.
        /// </summary>
        async void _network_OnError(object sender, SoltedexEventArgs<string> e)
        {
            Disconnect();
            await Task.Delay(1000);
            Connect();
        }
        /// <summary>
        /// The stream is taken and the loop started only for a connected client, so the loop's
        /// first check of client.Connected sees a live socket.
        /// </summary>
        void OnConnected()
        {
            try
            {
                if (client != null && client?.Connected == true)
                {
                    nwStream = client.GetStream();
                    StartTcpServer();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Full dispose of all services is recommended to prevent memory issues
        /// </summary>
        async Task Dispose()
        {
            // Shutdown order: the loop is told to stop and then polled each second until it
            // reports IsConnected false. Only after that is the socket closed, so the loop is not
            // reading a stream that is closing under it.
            try
            {
                //Wait for all connections to close
                while (IsConnected)
                {
                    StopTcpServer();
                    await Task.Delay(1000);
                }

                if (client != null)
                {
                    //Close socket if already open - not likely to ever happen
                    try
                    {
                        if (client != null && client?.Connected == true)
                        {
                            client.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Stamps, sends and waits for one instruction. Layout used here: byte 1 is passed as a
        /// tracking byte, byte 2 is the command code used to match the reply, byte 3 takes
        /// ControllerAddress, byte 4 is passed as the door, and the byte before last takes the
        /// checksum. The payload's Data array is modified in place, and the same payload object is
        /// returned with Response set only when a reply was claimed.
        /// </summary>
        async Task<Payload> SendInstructionWithResponse(Payload function)
        {
            // Initialise is async void and is not awaited, so the reconnect is only started here;
            // this send still goes through the current nwStream.
            if (!client.Connected)
            {
                Initialise(EndPoint.Address, EndPoint.Port);
            }

            try
            {
                // The address is written before the checksum, so the checksum covers it.
                byte[] instruction = function.Data;

                //Assign Controller Address
                instruction[3] = ControllerAddress;

                //Compute checksum
                instruction[instruction.Length - 2] = Instruction.CalculateChecksum(instruction, -2);

                // A late reply to an earlier send of this command, which timed out, is dropped so
                // that it cannot be taken as the reply to this one.
                lock (listResponseFrames)
                {
                    listResponseFrames.RemoveAll(x => ((Instruction.InstructionLookup)x.Instruction) == (Instruction.InstructionLookup)instruction[2]);
                }

                //Send Instruction
                nwStream.Write(instruction, 0, instruction.Length);

                //Wait for response frame
                int index = await ResponseFrame((Instruction.InstructionLookup)function.Data[2], function.Data[1], ControllerAddress, function.Data[4]);

                // ResponseFrame's index is used only as a found or not-found signal, because the
                // list may change between its check and this point.
                if (index > -1)
                {
                    // The matched frame is taken out of the queue so a later command with the same
                    // code cannot take it again. It is found again under the lock, as another
                    // sender may have taken a frame since.
                    lock (listResponseFrames)
                    {
                        index = listResponseFrames.FindIndex(x => ((Instruction.InstructionLookup)x.Instruction) == (Instruction.InstructionLookup)instruction[2]);
                        if (index > -1)
                        {
                            function.Response = listResponseFrames[index];
                            listResponseFrames.RemoveAt(index);
                        }
                    }
                }

                // Returned in every case, including when nothing was claimed or an exception was
                // swallowed; callers must test Response for null.
                return function;
            }
            catch (Exception ex)
            {
                return function;
            }
        }

        /// <summary>
        /// Polls listResponseFrames every 10 ms for any frame whose command code equals cmd; the
        /// match uses the code alone. The check runs with retries 0 through 601 and the loop ends
        /// on the check where retries reaches 601, giving about 602 passes, roughly six seconds
        /// plus scheduling delay. The result is the index from the last check, or -1.
        /// </summary>
        async Task<int> ResponseFrame(Instruction.InstructionLookup cmd, byte trackingByte, byte address, byte door)
        {
            int index = -1;
            int retries = 0;
            bool exit = false;
            // Task.Run with an async lambda yields a task that ends only when the whole polling
            // loop has finished, so the await below covers every pass.
            await Task.Run(async () =>
            {
                while (!exit)
                {
                    lock (listResponseFrames)
                    {
                        index = listResponseFrames.FindIndex(x => ((Instruction.InstructionLookup)x.Instruction) == cmd);
                    }

                    // The frame is only found here, not removed; the caller takes it under its own
                    // lock.
                    if (index > -1 || retries > (5 * 120))
                    {
                        exit = true;
                    }

                    await Task.Delay(10);
                    retries++;
                }
            });

            return index;
        }



        /// <summary>
        /// IsRunning is set before the loop starts, so its first while check passes.
        /// </summary>
        void StartTcpServer()
        {
            IsRunning = true;

            // TcpListeningThreadAsync is async void, so this task ends at the loop's first await.
            // Nothing here observes the loop's end or its errors; only IsConnected shows that it
            // stopped.
            Task.Run(() =>
            {
                TcpListeningThreadAsync();
            });

        }

        /// <summary>
        /// Only clears the flag; the loop notices on its next pass and then sets IsConnected false.
        /// </summary>
        void StopTcpServer()
        {
            IsRunning = false;
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte, in array order. Example: {0x00, 0x12, 0xD6,
        /// 0x87} becomes "0012D687".
        /// </summary>
        static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:X2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// 1.   Send instruction
        /// 2.   Detect response frame available.
        /// 3.   Response received
        /// 4.   Process response frame
        /// 5.   Confirm response frame
        /// </summary>
        async void TcpListeningThreadAsync()
        {
            // Reads, frames and dispatches in one loop on one thread. Any exception outside the
            // inner read block ends the loop and sets IsConnected false.
            try
            {
                // Frames split from the buffer in the current pass; the dispatch loop below drains
                // it to empty, so each pass starts numbering frames from index 0.
                List<Frame> response = new List<Frame>();
                // Bytes carried between reads, so a frame split across two reads is rebuilt here.
                List<byte> listBuffer = new List<byte>();

                while (IsRunning)
                {
                    byte[] buffer = new byte[2048];

                    // A dropped connection ends the loop for good; only a new Connect starts
                    // another.
                    if (client == null || client?.Connected == false)
                    {
                        IsConnected = false;
                        return;
                    }
                    else
                    {
                        //No bytes ready, wait a while
                        if (client.Connected && client.Available < 1)
                        {
                            // Polling in place of a blocking read keeps the IsRunning check
                            // reached about every 10 ms while the line is quiet.
                            await Task.Delay(10);
                        }
                        //Read all bytes from network buffer
                        else if (client.Connected && client.Available > 0)
                        {
                            try
                            {
                                // Available was above zero, so the read returns with at least one
                                // byte; it takes at most 2048 bytes, and any more wait for the
                                // next pass.
                                int length = nwStream.Read(buffer, 0, buffer.Length);

                                byte[] data = new byte[length];
                                for (int i = 0; i < length; i++)
                                {
                                    data[i] = buffer[i];
                                }

                                // New bytes go after any partial frame left by the previous pass.
                                listBuffer.AddRange(data);

                                // Bytes ahead of the next 0x02 are dropped, so the buffer is
                                // drained after a read out of step with frame starts.
                                int start = listBuffer.IndexOf(0x02);
                                listBuffer.RemoveRange(0, start > -1 ? start : listBuffer.Count);
                                // A buffer of 7 bytes or fewer cannot hold a header plus any data,
                                // so it is kept for the next read.
                                if (listBuffer.Count > 7)//Receieved at least HEADER + 1 byte
                                {
                                    // This is the only place that sets IsConnected true.
                                    IsConnected = true;
                                    int index = 0;

                                    // Splits every whole frame in the buffer. Frame length = 7
                                    // header bytes + Header[6] data bytes + 2 trailer bytes. With
                                    // Header[6] = 17, a card swipe is 26 bytes. A frame cut off by
                                    // the end of a read stays in the buffer until the rest arrives.
                                    while (listBuffer.Count > 7 && listBuffer.Count >= 9 + listBuffer[6])
                                    {
                                        // The header, data and trailer are collected here in wire
                                        // order, so the checksum can be recomputed over the exact
                                        // received bytes.
                                        List<byte> rawFrame = new List<byte>();

                                        //FOUND HEADER
                                        response.Add(new Frame()
                                        {
                                            Header = listBuffer.GetRange(0, 7).ToArray(),
                                        });

                                        // The header copy is taken before RemoveRange, which
                                        // shifts the next part of the frame to index 0.
                                        rawFrame.AddRange(listBuffer.GetRange(0, 7).ToArray());
                                        listBuffer.RemoveRange(0, 7);

                                        //FOUND DATA
                                        if (listBuffer.Count > response[index].Header.Last())
                                        {
                                            // The while condition needs at least 9 + Header[6]
                                            // bytes before the header is removed. That leaves at
                                            // least Header[6] + 2 bytes afterwards, so this data
                                            // test and the trailer test below always pass for a
                                            // frame split here.
                                            response[index].Data = listBuffer.GetRange(0, response[index].Header.Last()).ToArray();

                                            rawFrame.AddRange(listBuffer.GetRange(0, response[index].Header.Last()).ToArray());
                                            listBuffer.RemoveRange(0, response[index].Header.Last());

                                            //FOUND FOOTER (to end of frame)
                                            if (listBuffer.Count > 1)
                                            {
                                                //FOUND TRAILER
                                                response[index].Trailer = listBuffer.GetRange(0, 2).ToArray();

                                                // Trailer[0] is the checksum byte and Trailer[1] the
                                                // closing byte; the closing byte is stored but not
                                                // compared with anything.
                                                rawFrame.AddRange(listBuffer.GetRange(0, 2).ToArray());
                                                listBuffer.RemoveRange(0, 2);

                                                //FOUND FRAME -------------------------------------
                                                response[index].OrganisedData = new Frame.Structure()
                                                {
                                                    Random = response[index].Header[1],
                                                    Command = response[index].Header[2],
                                                    Address = response[index].Header[3],
                                                    Door = response[index].Header[4],
                                                    LengthL = response[index].Header[5],
                                                    LengthH = response[index].Header[6],
                                                    Data = response[index].Data,
                                                    Checksum = response[index].Trailer[0],
                                                };
                                                // A frame is accepted only when the checksum
                                                // recomputed over the raw bytes equals the received
                                                // checksum byte. Header[5] goes to LengthL and
                                                // Header[6], which also set the frame length, goes
                                                // to LengthH.
                                                response[index].isVerified = Instruction.CalculateChecksum(rawFrame.ToArray(), -2) == response[index].OrganisedData.Checksum;
                                                response[index].RawFrame = rawFrame.ToArray();
                                                // The command code becomes the frame's Instruction,
                                                // which ResponseFrame and
                                                // SendInstructionWithResponse compare with the sent
                                                // byte 2.
                                                response[index].Instruction = (Instruction.InstructionLookup)response[index].OrganisedData.Command;
                                            }
                                        }
                                        index++;
                                    }

                                    // Event frames are answered before anything else happens. If
                                    // an ack or parse throws, the frame is dropped all the same.
                                    while (response.Count > 0)
                                    {
                                        // Frames are handled in arrival order, always from the
                                        // head of the list.
                                        Frame packet = response[0];

                                        // Unverified frames are neither acknowledged nor queued
                                        // for a sender, so a sender waiting on that code times
                                        // out.
                                        if (packet.isVerified)
                                        {
                                            switch (packet.OrganisedData.Command)
                                            {
                                                //Receipt of Door State Change
                                                case 82:
                                                    try
                                                    {
                                                        // The door-state frame is acknowledged and removed,
                                                        // but nothing is parsed from it and no event is
                                                        // raised.
                                                        AckState(packet, nwStream);
                                                        response.RemoveAt(0);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        response.RemoveAt(0);
                                                    }
                                                    break;
                                                //Receipt of Card Swipe Request
                                                case (byte)Instruction.InstructionLookup.CardSwipeRecord:
                                                    try
                                                    {
                                                        // The acknowledgement goes out before parsing, so
                                                        // the controller is answered even when parsing
                                                        // throws and only Error is raised.
                                                        AckSwipe(packet, nwStream);
                                                        ParseCardSwipeRecord(new SoltedexEventArgs<Frame>(packet));
                                                        response.RemoveAt(0);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        response.RemoveAt(0);
                                                        OnError(new SoltedexEventArgs<string>("Swipe Card Status: " + ex.Message));
                                                    }
                                                    break;
                                                //Receipt of Alarm
                                                case 84:
                                                    try
                                                    {
                                                        AckAlarm(packet, nwStream);
                                                        response.RemoveAt(0);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        response.RemoveAt(0);
                                                        OnError(new SoltedexEventArgs<string>("Alarm Status: " + ex.Message));
                                                    }
                                                    break;
                                                //Receipt of Heartbeat
                                                case (byte)Instruction.InstructionLookup.ControllerState:
                                                    try
                                                    {
                                                        // Removed first, so a throw from
                                                        // ParseControllerState, such as an invalid date,
                                                        // cannot leave the frame at the head and stall this
                                                        // loop; the catch only raises Error.
                                                        response.RemoveAt(0);

                                                        AckHeartbeat(packet, nwStream);
                                                        ParseControllerState(new SoltedexEventArgs<Frame>(packet));
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        OnError(new SoltedexEventArgs<string>("Heartbeat: " + ex.Message));
                                                    }
                                                    break;
                                                default:
                                                    // Every verified frame with an unlisted code is
                                                    // queued for a waiting sender, including ones no
                                                    // sender asked for. Such a frame stays queued until
                                                    // a later send of the same code clears or claims it.
                                                    lock (listResponseFrames)
                                                    {
                                                        listResponseFrames.Add(packet);
                                                    }

                                                    // A one-byte data block is treated as an accept or
                                                    // reject reply: 0x06 sets Acknowledged true, 0x15
                                                    // sets it false, and any other value leaves it
                                                    // false.
                                                    if (packet.OrganisedData.LengthH == 1)//Only acknowledge frame
                                                    {
                                                        if (packet.OrganisedData.Data[0] == 0x06)
                                                        {
                                                            packet.Acknowledged = true;
                                                        }
                                                        else if (packet.OrganisedData.Data[0] == 0x15)
                                                        {
                                                            packet.Acknowledged = false;
                                                        }
                                                    }
                                                    // Subscribers see every reply frame here, whether or
                                                    // not a sender claims it.
                                                    OnInstruction_Response(new SoltedexEventArgs<Frame>(packet));
                                                    response.RemoveAt(0);
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            //Discard frames that failed verification
                                            response.RemoveAt(0);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
                // Stopped through IsRunning: Dispose waits for this before closing the socket.
                IsConnected = false;
            }
            catch
            {
                // Any exception outside the per-read catch ends the loop, so Dispose's wait can
                // also end this way.
                IsConnected = false;
            }
        }

        /// <summary>
        /// The acknowledgement copies bytes 1 to 4 of the received frame and sends two zero data
        /// bytes with length 2. The frame is 11 bytes and the checksum is filled in before sending.
        /// A failed write is swallowed, so Acknowledged then stays false and the dispatch loop's
        /// catch is not reached.
        /// </summary>
        Frame AckHeartbeat(Frame frame, NetworkStream stream)
        {
            try
            {
                // The 0x00 in the checksum position is a placeholder; the next step overwrites it.
                byte[] instruction = new byte[]
                {
                    0x02,//Start of Frame
                    frame.RawFrame[1],//Random
                    frame.RawFrame[2],//Original Scan Number
                    frame.RawFrame[3],//Control
                    frame.RawFrame[4],//Serial Number
                    0x02,//Length Low
                    0x00,//Length High
                    0x00,//Data 1
                    0x00,//Data 2
                    0x00,//Checksum
                    0x03,//End of Frame
                };
                //Compute checksum
                instruction[instruction.Length - 2] = Instruction.CalculateChecksum(instruction, -2);


                //Send Instruction
                Console.WriteLine($"{this.EndPoint} - Sending Heartbeat Acknowledgement");
                // This write and the ones in SendInstructionWithResponse share one stream and run
                // on different threads.
                stream.Write(instruction, 0, instruction.Length);
                frame.Acknowledged = true;
            }
            catch { }

            return frame;
        }
        /// <summary>
        /// Same 10-byte acknowledgement shape as AckSwipe and AckState, with one data byte. Here
        /// the byte is the alarm record's Data[9], echoed back.
        /// </summary>
        Frame AckAlarm(Frame frame, NetworkStream stream)
        {
            try
            {
                // Reading Data[9] throws inside this try when the data block is shorter than 10
                // bytes. No acknowledgement is sent then and Acknowledged stays false.
                byte alarmScanNumber = frame.Data[9];
                byte[] instruction = new byte[]
                {
                    0x02,//Start of Frame
                    frame.RawFrame[1],//Random
                    frame.RawFrame[2],//Original Scan Number
                    frame.RawFrame[3],//Control
                    frame.RawFrame[4],//Serial Number
                    0x01,//Length Low
                    0x00,//Length High
                    alarmScanNumber,
                    0x00,//Checksum
                    0x03,//End of Frame
                };

                //Compute checksum
                instruction[instruction.Length - 2] = Instruction.CalculateChecksum(instruction, -2);


                //Send Instruction
                Console.WriteLine($"{this.EndPoint} - Sending Alarm Acknowledgement");
                stream.Write(instruction, 0, instruction.Length);
                frame.Acknowledged = true;
            }
            catch { }

            return frame;
        }
        /// <summary>
        /// Echoes the swipe record's Data[16], the same byte ParseCardSwipeRecord reads as the
        /// record serial. A 17-byte data block, which is the 26-byte swipe frame, is needed for
        /// this index.
        /// </summary>
        Frame AckSwipe(Frame frame, NetworkStream stream)
        {
            try
            {
                byte swipeScanNumber = frame.Data[16];
                byte[] instruction = new byte[]
                {
                    0x02,//Start of Frame
                    frame.RawFrame[1],//Random
                    frame.RawFrame[2],//Original Scan Number
                    frame.RawFrame[3],//Control
                    frame.RawFrame[4],//Serial Number
                    0x01,//Length Low
                    0x00,//Length High
                    swipeScanNumber,
                    0x00,//Checksum
                    0x03,//End of Frame
                };

                //Compute checksum
                instruction[instruction.Length - 2] = Instruction.CalculateChecksum(instruction, -2);


                //Send Instruction
                Console.WriteLine($"{this.EndPoint} - Sending Card Swipe Acknowledgement");
                stream.Write(instruction, 0, instruction.Length);
                frame.Acknowledged = true;
            }
            catch { }

            return frame;
        }
        /// <summary>
        /// Echoes Data[3] of the door-state record as the single data byte of the acknowledgement.
        /// </summary>
        Frame AckState(Frame frame, NetworkStream stream)
        {
            try
            {
                byte doorScanNumber = frame.Data[3];
                byte[] instruction = new byte[]
                {
                    0x02,//Start of Frame
                    frame.RawFrame[1],//Random
                    frame.RawFrame[2],//Original Scan Number
                    frame.RawFrame[3],//Control
                    frame.RawFrame[4],//Serial Number
                    0x01,//Length Low
                    0x00,//Length High
                    doorScanNumber,
                    0x00,//Checksum
                    0x03,//End of Frame
                };

                //Compute checksum
                instruction[instruction.Length - 2] = Instruction.CalculateChecksum(instruction, -2);


                //Send Instruction
                Console.WriteLine($"{this.EndPoint} - Sending Card State Acknowledgement");
                stream.Write(instruction, 0, instruction.Length);
                frame.Acknowledged = true;
            }
            catch { }

            return frame;
        }




        /// <summary>
        /// Async void: the caller gets control back at the first await in Dispose, before the loop
        /// has stopped or the socket has closed.
        /// </summary>
        public async void Disconnect()
        {
            await Dispose();
        }

        /// <summary>
        /// Up to six tries in all (retries 0 through 5), 100 ms apart, each waiting up to about
        /// six seconds. The payload comes back unchanged if no reply matches.
        /// </summary>
        public async Task<Payload> SendInstruction(Payload function)
        {
            // Only a reply claimed by SendInstructionWithResponse ends the loop early. A send that
            // times out and a send that fails inside SendInstructionWithResponse both count as one
            // try.
            try
            {
                int retries = 0;
                while (true)
                {
                    if (retries > 5)//5 retries before returning
                    {
                        return function;
                    }

                    // The same payload is resent each try. Address and checksum are written again
                    // into the same Data array, so the bytes sent do not change between tries.
                    var response = await SendInstructionWithResponse(function);

                    if (response.Response != null)
                    {
                        retries = 0;
                        return response;
                    }
                    retries++;
                    await Task.Delay(100);
                }
            }
            catch
            {
                return function;
            }
        }

        #region Class Methods

        /// <summary>
        /// Reads the swipe record laid out as: Data[0..3] card number, Data[4..9] second, minute,
        /// hour, day, month and two-digit year, Data[10] event type, Data[11] floor, Data[12]
        /// direction, Data[13] reader, Data[14] alarm flag, Data[15] records to follow, Data[16]
        /// record serial. Direction, reader, alarm flag and serial are not put into the raised
        /// event.
        /// </summary>
        private void ParseCardSwipeRecord(SoltedexEventArgs<Frame> e)
        {
            StringBuilder builder = new StringBuilder();

            // The four bytes are read big-endian. Example: 00 12 D6 87 gives 0x0012D687 = 1234567.
            // A first byte of 0x80 or above gives a negative int, as Convert.ToInt32 in base 16
            // reads eight hex digits as two's complement.
            int card = Convert.ToInt32(ByteArrayToString(new byte[] { e.Item.Data[0], e.Item.Data[1], e.Item.Data[2], e.Item.Data[3] }), 16);
            // The year byte is added to 2000. When the text does not parse, TryParse leaves time
            // as DateTime.MinValue and the event is still raised with that value.
            DateTime.TryParse(string.Format("{0}-{1}-{2} {3}:{4}:{5} ", 2000 + e.Item.Data[9], e.Item.Data[8], e.Item.Data[7], e.Item.Data[6], e.Item.Data[5], e.Item.Data[4]), out DateTime time);

            byte eventType = e.Item.Data[10];
            byte floor = e.Item.Data[11];
            byte inOut = e.Item.Data[12];
            byte door = e.Item.Data[13];
            byte isAlarm = e.Item.Data[14];
            byte recordsToFollow = e.Item.Data[15];
            byte recordSerial = e.Item.Data[16];

            builder.AppendLine("\nCard Swipe: " + time.ToString("d/MM/yyyy h:mm:ss"));
            builder.AppendLine("\tFloor: " + floor.ToString());
            builder.AppendLine("\tCard#: " + card.ToString() + " ---> " + eventType.ToString());
            builder.AppendLine("\tDirection: " + inOut.ToString());
            builder.AppendLine("\tReader: " + door.ToString());
            builder.AppendLine("\tIs Alarm Record: " + isAlarm.ToString());
            builder.AppendLine("\tRecord Serial: " + recordSerial.ToString());
            builder.AppendLine("\tRecords To Follow: " + recordsToFollow.ToString());

            // Raised on the listening loop's thread, after the acknowledgement for this record has
            // already been written.
            OnRecordEvent(new RecordEventResponse()
            {
                CardNumber = card,
                LiftControllerID = LiftControllerID,
                FloorNumber = floor,
                EventID = eventType,
                Time = time,
                EventsToFollow = recordsToFollow
            });
        }
        /// <summary>
        /// Reads the heartbeat data: Data[1..6] hold the two-digit year, month, day, hour, minute
        /// and second, and Data[9..16] hold eight bytes of floor flags. The DateTime constructor
        /// throws on an out-of-range field; the dispatch loop catches that and raises Error, and no
        /// heartbeat event follows.
        /// </summary>
        private void ParseControllerState(SoltedexEventArgs<Frame> e)
        {
            StringBuilder builder = new StringBuilder();

            DateTime time = new DateTime(2000 + e.Item.Data[1], e.Item.Data[2], e.Item.Data[3], e.Item.Data[4], e.Item.Data[5], e.Item.Data[6]);
            // Eight bytes of eight bits each give 64 floor states.
            int[] floorBytes = new int[] { e.Item.Data[9], e.Item.Data[10], e.Item.Data[11], e.Item.Data[12], e.Item.Data[13], e.Item.Data[14], e.Item.Data[15], e.Item.Data[16] };

            List<bool> floorStates = new List<bool>();
            for (int i = 0; i < floorBytes.Length; i++)
            {
                // BitArray built from an int lists bit 0 first, and Length = 8 keeps only the low
                // byte. Floor n therefore maps to bit (n-1) % 8 of Data[9 + (n-1) / 8]. Example:
                // Data[9] = 0x05 makes floors 1 and 3 active.
                BitArray byteBits = new BitArray(new int[] { floorBytes[i] })
                {
                    Length = 8
                };

                bool[] bits = new bool[byteBits.Count];
                byteBits.CopyTo(bits, 0);
                floorStates.AddRange(bits);
            }

            builder.AppendLine("\nLift Controller Heartbeat: " + time.ToString("d/MM/yyyy h:mm:ss"));
            builder.AppendLine("    ========================");
            // Floor numbers in the text are 1-based, while FloorActiveState index 0 is floor 1.
            for (int i = 0; i < floorStates.Count; i++)
            {
                if (floorStates[i])
                {
                    builder.AppendLine("Elevator Floor Status [" + (i + 1).ToString() + "]: " + (floorStates[i]? "Active" : "Disabled"));
                }
            }

            // FloorActiveState always has 64 entries, in the order built above.
            OnHeartbeat(new HeartbeatResponse()
            {
                LiftControllerID = LiftControllerID,
                Time = time,
                FloorActiveState = floorStates.ToArray()
            });
        }
        #endregion

        private int lastCardSwipeRecord = 0;
        private int lastAlarmRecord = 0;
        private int lastCardStateRecord = 0;

        /// <summary>
        /// Payload of Heartbeat_Received, filled only by ParseControllerState.
        /// </summary>
        public class HeartbeatResponse
        {
            public int LiftControllerID { get; set; }
            public DateTime Time { get; set; }

            /// <summary>
            /// 64 entries; index i is floor i + 1, with true meaning the bit was set in the
            /// heartbeat.
            /// </summary>
            public bool[] FloorActiveState { get; set; }
        }
        
        /// <summary>
        /// Payload of RecordEvent_Received, filled only by ParseCardSwipeRecord from one swipe
        /// record.
        /// </summary>
        public class RecordEventResponse
        {
            public DateTime Time { get; set; }
            public int LiftControllerID { get; set; }
            public int CardNumber { get; set; }
            public int FloorNumber { get; set; }
            public int EventID { get; set; }
            /// <summary>
            /// Taken from Data[15] of the swipe record, the number of further records the
            /// controller reports after this one.
            /// </summary>
            public int EventsToFollow { get; set; }
        }
    }
}
