/*
 * Drives the lift controller client against a ControllerPeer on the other end of its connection,
 * and checks the exact frame bytes each side sends. The first test runs one session in order:
 * connect and accept, a pushed heartbeat that must be acknowledged and raised as an event, two
 * instructions answered with ACK (0x06) and NAK (0x15), a pushed card swipe, and two card uploads,
 * then disconnect. Each step reads the client's reply with peer.Read before sending the next
 * frame, so replies cannot interleave. The second test checks framing alone: start byte 0x02, a
 * little-endian data length at bytes 5 and 6, a checksum byte, and end byte 0x03.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AccessControlLibrary.Common;
using AccessControlLibrary.LiftController.Depricated;
using Xunit;

namespace Concierge.Tests.AccessControlLibrary
{
    public class LiftControllerTests
    {
        /// <summary>
        /// Upper bound for event waits and for the peer seeing the socket close, so a missing reply
        /// fails an assertion instead of hanging the run.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        [Fact]
        public async Task LiftControllerSession_AnswersInstructionsRaisesReportsAndAddsCards()
        {
            using (ControllerPeer peer = new ControllerPeer())
            {
                // The 2 passed here reappears as byte 3 of every frame in both directions, and
                // LiftControllerID 4 is the value the swipe event reports, since the swipe frame
                // does not carry it.
                ILiftControllerV2 lift = new ILiftControllerV2(peer.EndPoint, 2) { LiftControllerID = 4 };
                TaskCompletionSource<ILiftControllerV2.HeartbeatResponse> heartbeat = new TaskCompletionSource<ILiftControllerV2.HeartbeatResponse>();
                TaskCompletionSource<ILiftControllerV2.RecordEventResponse> swipe = new TaskCompletionSource<ILiftControllerV2.RecordEventResponse>();
                // TrySetResult keeps a second heartbeat or swipe from throwing; only the first one
                // is checked.
                lift.Heartbeat_Received += (sender, e) => heartbeat.TrySetResult(e);
                lift.RecordEvent_Received += (sender, e) => swipe.TrySetResult(e);
                lift.Connect();
                peer.Accept();

                // Heartbeat of 13-12-2026 09:30:15 with floors 1, 3 and 64 active, after a stray byte
                // and in two reads.
                byte[] beat = ControllerPeer.Frame(0x56, 0x31, 2, 0, 0, 26, 12, 13, 9, 30, 15, 0, 0, 0x05, 0, 0, 0, 0, 0, 0, 0x80);
                // The leading 0xFF and the pause between the two sends force the client to skip
                // bytes before a start byte and to join a frame that arrives in two reads.
                peer.Send(new byte[] { 0xFF }.Concat(beat.Take(9)).ToArray());
                System.Threading.Thread.Sleep(200);
                peer.Send(beat.Skip(9).ToArray());
                byte[] ack = peer.Read();
                // The acknowledgement has 0x31 and 0x56 in the reverse of their order in the Frame
                // call, address 2, a data length of 2 (0x02, 0x00) and two zero data bytes.
                Assert.Equal(new byte[] { 0x02, 0x31, 0x56, 2, 0, 0x02, 0x00, 0, 0 }, ack.Take(9));
                Assert.True(heartbeat.Task.Wait(Wait));
                ILiftControllerV2.HeartbeatResponse state = heartbeat.Task.Result;
                Assert.Equal(new DateTime(2026, 12, 13, 9, 30, 15), state.Time);
                // The eight bytes from 0x05 form a 64-bit floor mask, lowest bit first: 0x05 sets
                // indices 0 and 2, and 0x80 in the eighth byte sets index 63.
                Assert.Equal(new[] { 0, 2, 63 }, Enumerable.Range(0, 64).Where(i => state.FloorActiveState[i]));

                // An instruction the controller answers with ACK, sent with its address filled in.
                Task<Payload> open = lift.SendInstruction(Instruction.OpenDoor(1));
                byte[] sent = peer.Read();
                // Byte 1 of the request is chosen by the client. The reply on the next line
                // repeats it, and the awaited task then completes with that reply.
                Assert.Equal(new byte[] { 0x02, sent[1], 0x2C, 2, 1, 0, 0 }, sent.Take(7));
                peer.Send(ControllerPeer.Frame(0x2C, sent[1], 2, 1, 0x06));
                Assert.True((await open).Response.Acknowledged);

                // One it refuses with NAK.
                Task<Payload> fire = lift.SendInstruction(Instruction.SetFireAlarm(true));
                sent = peer.Read();
                // For the fire alarm, bytes 5 and 6 give a data length of 2.
                Assert.Equal(new byte[] { 0x19, 2, 0, 2, 0, 0 }, sent.Skip(2).Take(6));
                peer.Send(ControllerPeer.Frame(0x19, sent[1], 2, 0, 0x15));
                Payload refused = await fire;
                Assert.NotNull(refused.Response);
                Assert.False(refused.Response.Acknowledged);

                // A swipe too short to read is dropped; then one the controller pushes: card
                // 12345678 on floor 5, record serial 0x2B.
                peer.Send(ControllerPeer.Frame(0x53, 0x46, 2, 1, 0x00, 0xBC));
                // The card number arrives big-endian: 12345678 is 0x00BC614E. The time fields come
                // second first, the reverse of the heartbeat. The client's acknowledgement on the
                // next line echoes the final serial byte 0x2B as its single data byte.
                peer.Send(ControllerPeer.Frame(0x53, 0x45, 2, 1, 0x00, 0xBC, 0x61, 0x4E, 5, 4, 8, 13, 12, 26, 1, 5, 1, 1, 0, 0, 0x2B));
                ack = peer.Read();
                Assert.Equal(new byte[] { 0x02, 0x45, 0x53, 2, 1, 0x01, 0x00, 0x2B }, ack.Take(8));
                Assert.True(swipe.Task.Wait(Wait));
                Assert.Equal(12345678, swipe.Task.Result.CardNumber);
                Assert.Equal(5, swipe.Task.Result.FloorNumber);
                Assert.Equal(4, swipe.Task.Result.LiftControllerID);
                Assert.Equal(new DateTime(2026, 12, 13, 8, 4, 5), swipe.Task.Result.Time);

                // Cards go up one instruction each: ID, number, PIN, floors, enabled, time zones, expiry.
                bool[] floors = new bool[16];
                floors[0] = floors[2] = true;
                for (int card = 1; card <= 2; card++)
                {
                    Task<Payload> add = lift.SendInstruction(Instruction.AddCard(card, 12345677 + card, floors, "1234"));
                    sent = peer.Read();
                    // Data length is 29. The byte before the card number is the card ID less one.
                    // The number is little-endian here: 12345678 becomes 4E 61 BC 00 and 12345679
                    // becomes 4F 61 BC 00. The PIN "1234" goes out as 0x12 0x34, and floors 0 and
                    // 2 give the mask byte 0x05.
                    Assert.Equal(new byte[] { 0x62, 2, 0, 29, 0, 0, 0, (byte)(card - 1), (byte)(0x4D + card), 0x61, 0xBC, 0, 0x12, 0x34, 0xFF, 0xFF, 0x05, 0 },
                        sent.Skip(2).Take(18));
                    // Bytes 28 to 35 are the same for both cards, because neither card sets them.
                    Assert.Equal(new byte[] { 1, 0, 1, 99, 1, 1, 23, 59 }, sent.Skip(28).Take(8));
                    peer.Send(ControllerPeer.Frame(0x62, sent[1], 2, 0, 0x06));
                    Assert.True((await add).Response.Acknowledged);
                }

                lift.Disconnect();
                Assert.True(peer.WaitClosed(Wait));
                Assert.False(lift.IsConnected);
            }
        }

        [Fact]
        public void LiftInstructions_DeclareTheirDataLengthAndCarryTheirChecksum()
        {
            // One frame from each instruction builder, so a new builder can be added here to have
            // its framing checked.
            Payload[] frames =
            {
                Instruction.Reset(), Instruction.Restart(), Instruction.SyncTime(), Instruction.OpenDoor(1),
                Instruction.SetLiftParameter(true, false, 3, 5, 1234, 1, true, new bool[10]),
                Instruction.AddCard(1, 5, new bool[64]), Instruction.DeleteCard(3), Instruction.DeleteAllCards(),
                Instruction.AddTimeZone(1, TimeSpan.Zero, new TimeSpan(23, 59, 0), true, true, true, true, true, false, false, false,
                    Instruction.VerificationMode.CardOrPin, new DateTime(2031, 1, 2), 1),
                Instruction.DeleteTimeZone(1), Instruction.SetFireAlarm(false)
            };
            foreach (Payload frame in frames)
            {
                byte[] b = frame.Data;
                // Nine bytes are framing: seven header bytes, plus the checksum and end byte.
                Assert.Equal(b.Length - 9, b[5] + (b[6] << 8));
                Assert.Equal(0x02, b[0]);
                Assert.Equal(0x03, b[b.Length - 1]);
                // The checksum byte equals ControllerPeer.Xor taken over every byte before it.
                Assert.Equal(ControllerPeer.Xor(b, b.Length - 2), b[b.Length - 2]);
            }
            // A duress code of fewer than four digits is padded with zeros.
            Assert.Equal(new byte[] { 0x01, 0x23 }, Instruction.SetLiftParameter(true, false, 3, 5, 123, 1, true, new bool[10]).Data.Skip(12).Take(2));
        }
    }
}
