/*
 * Runs one IControllerV2 session against a ControllerPeer on loopback, and checks the framing of
 * the instruction builders. The session test connects, accepts on the peer, then walks a fixed
 * exchange: a heartbeat the library must reassemble and acknowledge, one instruction answered with
 * ACK and one with NAK, a pushed card swipe, and a three-card batch upload, then disconnects. Each
 * step reads the library's frame before answering it, so the order of Send and Read calls matters.
 * A frame that never arrives shows up as the peer's ten-second read timeout, and events are waited
 * on with the same limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AccessControlLibrary.AccessController.Depricated;
using AccessControlLibrary.Common;
using Xunit;

namespace Concierge.Tests.AccessControlLibrary
{
    public class DoorControllerTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        [Fact]
        public async Task DoorControllerSession_AnswersInstructionsRaisesReportsAndUploadsCards()
        {
            using (ControllerPeer peer = new ControllerPeer())
            {
                // Address 3 is written into every frame the library sends, while ControllerID 7
                // never goes on the wire.
                IControllerV2 controller = new IControllerV2(peer.EndPoint, 3) { ControllerID = 7 };
                TaskCompletionSource<IControllerV2.HeartbeatResponse> heartbeat = new TaskCompletionSource<IControllerV2.HeartbeatResponse>();
                TaskCompletionSource<IControllerV2.CardSwipeEventResponse> swipe = new TaskCompletionSource<IControllerV2.CardSwipeEventResponse>();
                List<int> uploaded = new List<int>();
                // TrySetResult keeps a second heartbeat or swipe from throwing once the first has
                // completed the task.
                controller.Heartbeat += (sender, e) => heartbeat.TrySetResult(e);
                controller.CardSwipeEvent += (sender, e) => swipe.TrySetResult(e);
                controller.BatchCardUploadStatus += (sender, e) => uploaded.Add(e.Uploaded);
                controller.Connect();
                peer.Accept();

                // Heartbeat of 13-12-2026 09:30:15: two doors, door 1 open and locked, its relay
                // on, batches of 2 cards, card validity and 4-byte PINs. It comes after a stray byte
                // and in two reads.
                byte[] beat = ControllerPeer.Frame(0x56, 0x21, 3, 0, 0, 26, 12, 13, 9, 30, 15, 0x11, 2, 0, 0x11, 2, 0x01);
                // The 0xFF ahead of the 02 and the split after nine bytes (seven header bytes plus
                // two data bytes) make the library skip noise and wait for the rest of a frame;
                // the 200 ms pause keeps the two writes apart.
                peer.Send(new byte[] { 0xFF }.Concat(beat.Take(9)).ToArray());
                Thread.Sleep(200);
                peer.Send(beat.Skip(9).ToArray());
                byte[] ack = peer.Read();
                // The acknowledgement echoes random 0x21, command 0x56, address 3 and door 0, with
                // length 02 00 (low byte first) and two zero data bytes.
                Assert.Equal(new byte[] { 0x02, 0x21, 0x56, 3, 0, 0x02, 0x00, 0, 0 }, ack.Take(9));
                Assert.True(heartbeat.Task.Wait(Wait));
                IControllerV2.HeartbeatResponse state = heartbeat.Task.Result;
                // Data bytes 26, 12, 13, 9, 30, 15 are read as year in the century, month, day,
                // hour, minute, second.
                Assert.Equal(new DateTime(2026, 12, 13, 9, 30, 15), state.Time);
                Assert.Equal(2, state.ControllerFunctions.MaxBatchCardUpload);
                Assert.True(state.ControllerFunctions.PinHas4Bytes);
                Assert.Equal(new[] { DoorLockEnum.Locked, DoorLockEnum.Unlocked }, state.ControllerFunctions.DoorLockState.ToArray());
                Assert.Equal(new[] { DoorContactEnum.Open, DoorContactEnum.Closed }, state.ControllerFunctions.DoorContactState.ToArray());
                Assert.Equal(new[] { DoorRelayEnum.Active, DoorRelayEnum.Inactive }, state.ControllerFunctions.DoorRelayState.ToArray());
                Assert.Equal(IControllerV2.ControllerType.TwoDoor, controller.ControllerDoorCount);

                // An instruction the controller answers with ACK, sent with its address filled in.
                Task<Payload> open = controller.SendInstruction(Instruction.OpenDoor(1));
                byte[] sent = peer.Read();
                // The library's frame is 02, its own random byte, command 0x2C, address 3, door 1
                // and a zero length. The reply copies sent[1], the command, the address and the
                // door, and carries 0x06 as its only data byte.
                Assert.Equal(new byte[] { 0x02, sent[1], 0x2C, 3, 1, 0, 0 }, sent.Take(7));
                peer.Send(ControllerPeer.Frame(0x2C, sent[1], 3, 1, 0x06));
                Assert.True((await open).Response.Acknowledged);

                // One it refuses with NAK.
                Task<Payload> lockDoor = controller.SendInstruction(Instruction.LockDoor(2, true));
                sent = peer.Read();
                // From the third byte on: command 0x2F, address 3, door 2, length 01 00, and one
                // data byte 01 for the true argument.
                Assert.Equal(new byte[] { 0x2F, 3, 2, 1, 0, 1 }, sent.Skip(2).Take(6));
                peer.Send(ControllerPeer.Frame(0x2F, sent[1], 3, 2, 0x15));
                Payload refused = await lockDoor;
                // A NAK still yields a Response, only with Acknowledged false, so callers must
                // check the flag and not test for null.
                Assert.NotNull(refused.Response);
                Assert.False(refused.Response.Acknowledged);

                // A card swipe the controller pushes: card 12345678 at door 2, record serial 0x2A.
                peer.Send(ControllerPeer.Frame(0x53, 0x44, 3, 2, 0x4E, 0x61, 0xBC, 0x00, 5, 4, 8, 13, 12, 26, 1, 2, 0, 0x2A));
                ack = peer.Read();
                // The acknowledgement echoes the controller's random byte 0x44 and has a one-byte
                // body, the record serial 0x2A.
                Assert.Equal(new byte[] { 0x02, 0x44, 0x53, 3, 2, 0x01, 0x00, 0x2A }, ack.Take(8));
                Assert.True(swipe.Task.Wait(Wait));
                Assert.Equal(12345678, swipe.Task.Result.CardNumber);
                Assert.Equal(2, swipe.Task.Result.DoorNumber);
                // ControllerID 7 comes from the property set at construction, since the frame
                // carries only address 3.
                Assert.Equal(7, swipe.Task.Result.ControllerID);
                Assert.Equal(new DateTime(2026, 12, 13, 8, 4, 5), swipe.Task.Result.Time);

                // Three cards go up in batches of two, each batch answered with its count.
                List<Instruction.CardDetails> cards = new List<Instruction.CardDetails>();
                for (int i = 0; i < 3; i++)
                    cards.Add(new Instruction.CardDetails { cardNum = 1000 + i, pin = "1234", authDoor = new byte[] { 0, 0, 1, 1 }, valid = new DateTime(2030, 5, 1, 17, 45, 0) });
                // The three cards go out as two frames, and the second is sent only after the
                // first has been answered.
                Task<bool> upload = controller.SendBatchCards(cards, new CancellationTokenSource());
                byte[] first = peer.Read();
                // Instruction 1, 2 cards from card ID 0; each card: number, PIN, doors 4 to 1, expiry.
                Assert.Equal(new byte[] { 0x88, 3, 0, 5 + 2 * 17, 0, 1, 0, 2, 0, 0 }, first.Skip(2).Take(10));
                // Card 1000 is E8 03 00 00, low byte first. PIN "1234" packs its digits as 12 34
                // and is padded to four bytes with FF. The expiry 30 5 1 17 45 is 2030-05-01
                // 17:45.
                Assert.Equal(new byte[] { 0xE8, 0x03, 0, 0, 0x12, 0x34, 0xFF, 0xFF, 0, 0, 1, 1, 30, 5, 1, 17, 45 }, first.Skip(12).Take(17));
                // The reply is ACK 0x06 followed by the number of cards taken, which reaches the
                // BatchCardUploadStatus handler as 2.
                peer.Send(ControllerPeer.Frame(0x88, first[1], 3, 0, 0x06, 2));
                byte[] second = peer.Read();
                // The second batch is instruction 2, one card, from card ID 2. Its first card
                // byte, 0xEA, is the low byte of 1002 (0x3EA).
                Assert.Equal(new byte[] { 2, 0, 1, 2, 0 }, second.Skip(7).Take(5));
                Assert.Equal(0xEA, second[12]);
                peer.Send(ControllerPeer.Frame(0x88, second[1], 3, 0, 0x06, 1));
                Assert.True(await upload);
                // There is one status event per batch, in order, each carrying the count from its
                // own reply.
                Assert.Equal(new[] { 2, 1 }, uploaded);

                controller.Disconnect();
                // WaitClosed sees a zero-byte read once the library shuts its socket, and
                // IsConnected then reads false.
                Assert.True(peer.WaitClosed(Wait));
                Assert.False(controller.IsConnected);
            }
        }

        /// <summary>
        /// Each builder's frame must start with 02 and end with 03. Its next-to-last byte is the
        /// XOR of every earlier byte, and the low-byte-first length at 5 and 6 equals the frame
        /// size less its nine fixed bytes.
        /// </summary>
        [Fact]
        public void DoorInstructions_DeclareTheirDataLengthAndCarryTheirChecksum()
        {
            Payload[] frames =
            {
                Instruction.Reset(), Instruction.Restart(), Instruction.SyncTime(), Instruction.DeleteTimeZone(1),
                Instruction.DeleteHolidays(), Instruction.OpenDoor(1), Instruction.OpenDoorLong(1), Instruction.CloseDoor(1),
                Instruction.LockDoor(1, false), Instruction.DeleteAllCards(), Instruction.SetFireAlarm(true),
                Instruction.SetAlarm(false), Instruction.UpdateCardState(1, true),
                Instruction.DoorParameter(1, 5, 5, false, true, true, false, false, true, 10),
                Instruction.ControllerParameter(99, 10, 0, 1234),
                Instruction.AddTimeZone(1, 1, TimeSpan.Zero, new TimeSpan(23, 59, 0), true, true, true, true, true, false, false, false,
                    Instruction.VerificationMode.CardOrPin, true, new DateTime(2031, 1, 2))
            };
            foreach (Payload frame in frames)
            {
                byte[] b = frame.Data;
                Assert.Equal(b.Length - 9, b[5] + (b[6] << 8));
                Assert.Equal(0x02, b[0]);
                Assert.Equal(0x03, b[b.Length - 1]);
                Assert.Equal(ControllerPeer.Xor(b, b.Length - 2), b[b.Length - 2]);
            }
            // The duress code goes as its digits read in hex; anti pass-back sets the top bit.
            Assert.Equal(new byte[] { 0x12, 0x34 }, frames[14].Data.Skip(12).Take(2));
            // frames[14] is ControllerParameter with code 1234. A code of 123 gives 01 23, as
            // though written 0123 with each pair of digits packed into one byte.
            Assert.Equal(new byte[] { 0x01, 0x23 }, Instruction.ControllerParameter(99, 10, 0, 123).Data.Skip(12).Take(2));
            // frames[15] is AddTimeZone. Its bytes 31 1 2 are the end date 2031-01-02 as year in
            // the century, month and day.
            Assert.Equal(new byte[] { 0x3E, 0x89, 31, 1, 2 }, frames[15].Data.Skip(12).Take(5));
        }
    }
}
