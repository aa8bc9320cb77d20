/*
 * Builds the byte frames sent to an access controller and returns each as a Payload with a short
 * label naming the command. Every builder uses one layout: 0x02, a random byte, the command code
 * from InstructionLookup, a zero byte, a door byte, a two-byte little-endian data length, the
 * data, an XOR checksum and a closing 0x03. The checksum is always written last, because it covers
 * everything before the final two bytes, including fields filled in after the array is created.
 * BatchAddCards sizes each card record from the flags on the given controller's Functions, so it
 * counts its data length only after the records are added.
 */
using AccessControlLibrary.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace AccessControlLibrary.AccessController.Depricated
{
    public static class Instruction
    {
        /// <summary>
        /// Each value is cast to a byte and placed third in a frame, after 0x02 and the random
        /// byte.
        /// </summary>
        public enum InstructionLookup
        {
            // Function Cards
            [Description("Reset Controller")]
            ResetController = 0x04,
            [Description("Restart Controller")]
            RestartController = 0x05,
            [Description("Sync Time & Date to Controller")]
            TimeSync = 0x07,
            [Description("Set Network Configurations")]
            NetworkConfig = 0x08,
            [Description("Add a Holiday")]
            AddHoliday = 0x09,
            [Description("Delete all Holidays")]
            DeleteAllHolidays = 0x0C,
            [Description("Add a Time zone")]
            AddTimeZone = 0x0D,
            [Description("Delete all Time zones")]
            ClearAllTimeZones = 0x0F,

            // Card Commands
            [Description("Delete Card")]
            DeleteCard = 0x16,
            [Description("Delete all Cards")]
            DeleteAllCards = 0x17,
            [Description("Set Alarm Output")]
            AlarmOutput = 0x18,
            [Description("Set Fire Alarm Output")]
            FireAlarmOutput = 0x19,
            [Description("Open a Door")]
            OpenDoor = 0x2C,
            [Description("Open a Door (Longer Duration)")]
            OpenDoorLong = 0x2D,
            [Description("Close a Door")]
            CloseDoor = 0x2E,
            [Description("Lock/Unlock a Door")]
            LockDoor = 0x2F,

            // Event Command
            [Description("Card State Event")]
            CardStateRecord = 0x52,
            [Description("Card Swipe Event")]
            CardSwipeRecord = 0x53,
            [Description("Alarm Event")]
            AlarmRecord = 0x54,
            [Description("Controller Status Event")]
            ControllerState = 0x56,
            // Names the receive loop uses for the four reports above.
            CARD_STATE = CardStateRecord,
            CARD_SWIPE = CardSwipeRecord,
            ALARM = AlarmRecord,
            HEARTBEAT = ControllerState,

            // Parameter Settings
            [Description("Set Door Parameter")]
            DoorParameter = 0x61,
            [Description("Add a Card")]
            AddCard = 0x62,
            [Description("Set Controller Parameter")]
            ControllerParameter = 0x63,
            [Description("Update Card State")]
            UpdateCardState = 0x66,
            [Description("Add Cards")]
            AddCards = 0x88

        }
        /// <summary>
        /// AddTimeZone writes this value into the time-zone record. All values here are below 0x80,
        /// which leaves the top bit free for the anti-pass-back flag added there.
        /// </summary>
        public enum VerificationMode
        {
            // single Card verification
            [Description("Card")]
            SingleCard = 0x01,

            // password verification
            [Description("PIN")]
            Pin = 0x08,

            // card or password verification
            [Description("Card or PIN")]
            CardOrPin = 0x09,

            // card and password verification
            [Description("Card & PIN")]
            CardAndPin = 0x02,

            [Description("First Card")]
            FirstCard = 0x10,

            // double swipe
            [Description("Double Card")]
            DoubleCard = 0x04,
            [Description("Alarm Timer")]
            AlarmTimer = 0x07,
            [Description("Door Timer")]
            DoorTimer = 0x03



        }
        /// <summary>
        /// Splits an int into two bytes, low first, and drops anything above 16 bits, so 300
        /// (0x012C) gives 0x2C, 0x01.
        /// </summary>
        private static byte[] SplitByteLowHigh(int value)
        {
            return new byte[] {
                (byte)value, (byte)(value >> 8) };
        }
        /// <summary>
        /// Returns a value from 0 to 254, because the upper bound of Random.Next is exclusive. It
        /// fills the second byte of each frame.
        /// </summary>
        private static byte RandomByte()
        {
            return Convert.ToByte(new Random().Next(0, 255));
        }


        /// <summary>
        /// XORs every byte except the last two, which are the checksum slot and the closing 0x03,
        /// so whatever the slot holds beforehand does not matter. With random byte 0x10, Restart's
        /// frame gives 0x02 ^ 0x10 ^ 0x05 = 0x17, and the zero bytes change nothing. A frame
        /// shorter than three bytes returns 0.
        /// </summary>
        public static byte CalculateChecksum(byte[] msg)
        {
            var checksum = (byte)0x00;
            for (int i = 0; i < msg.Length - 2; ++i)
            {
                checksum ^= msg[i];
            }
            return checksum;
        }

        public static Payload Reset()
        {
            // A nine-byte frame with the door byte and data length both zero, so it carries no
            // data.
            var msg = new byte[] {
                0x02, RandomByte(), (byte)InstructionLookup.ResetController, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x03
            };
            msg[msg.Length - 2] = CalculateChecksum(msg);
            return new Payload(msg, "ResetController");
        }
        public static Payload Restart()
        {
            var msg = new byte[] {
                0x02, RandomByte(), (byte)InstructionLookup.RestartController, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x03
            };
            msg[msg.Length - 2] = CalculateChecksum(msg);
            return new Payload(msg, "RestartController");
        }

        public static Payload DeleteTimeZone(byte doorNo)
        {
            // The door number goes in the door byte and again as the single data byte, with data
            // length 1.
            var msg = new byte[] {
                0x02, RandomByte(), (byte)InstructionLookup.ClearAllTimeZones,
                0x00, doorNo, 0x01, 0x00, doorNo, 0x00, 0x03
            };
            msg[msg.Length - 2] = CalculateChecksum(msg);
            return new Payload(msg, "DeleteTimeZone");
        }
        public static Payload DeleteHolidays()
        {
            var msg = new byte[] {
                0x02, RandomByte(), (byte)InstructionLookup.DeleteAllHolidays, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x03
            };
            msg[msg.Length - 2] = CalculateChecksum(msg);
            return new Payload(msg, "DeleteHolidays");
        }
        /// <summary>
        /// Builds a ten-byte time-zone record for one door. pos is one-based and sent minus one, so
        /// pos 1 becomes 0 and pos 0 wraps to 0xFF.
        /// </summary>
        public static Payload AddTimeZone(byte doorNo,
            byte pos,
        TimeSpan startTime,
        TimeSpan endTime,
        bool monday,
        bool tuesday,
        bool wednesday,
        bool thursday,
        bool friday,
        bool saturday,
        bool sunday,
        bool holiday,
        VerificationMode verification,
        bool antiPassBack,
        DateTime endDate
            )
        {
            var msg = new List<byte>();
            msg.Add(0x02);
            msg.Add(RandomByte());
            msg.Add((byte)InstructionLookup.AddTimeZone);
            msg.Add(0x00);
            msg.Add(doorNo);
            // Data length 10 covers the slot, the start and end times, the day flags, the
            // verification byte and the three-byte end date.
            msg.Add(0x0A);
            msg.Add(0x00);
            msg.Add((byte)(pos - 1));
            // Only the hour and minute components are sent. The day part of a TimeSpan of a day or
            // more is dropped, and so are the seconds.
            msg.Add((byte)startTime.Hours);
            msg.Add((byte)startTime.Minutes);
            msg.Add((byte)endTime.Hours);
            msg.Add((byte)endTime.Minutes);
            // Sunday is bit 0 up to Saturday at bit 6, and holiday is bit 7, so Monday to Friday
            // gives 0x3E.
            var dayFlags = (byte)0x00;
            dayFlags += (byte)(sunday ? 0x01 : 0);
            dayFlags += (byte)(monday ? 0x02 : 0);
            dayFlags += (byte)(tuesday ? 0x04 : 0);
            dayFlags += (byte)(wednesday ? 0x08 : 0);
            dayFlags += (byte)(thursday ? 0x10 : 0);
            dayFlags += (byte)(friday ? 0x20 : 0);
            dayFlags += (byte)(saturday ? 0x40 : 0);
            dayFlags += (byte)(holiday ? 0x80 : 0);
            msg.Add(dayFlags);
            // Adding 0x80 sets the top bit, so CardOrPin (0x09) with anti-pass-back becomes 0x89.
            verification += antiPassBack ? 0x80 : 0; //anti pass-back
            msg.Add((byte)verification);
            // The year is sent as an offset from 2000, so 2030 becomes 30. Years outside 2000 to
            // 2255 wrap in the byte cast.
            msg.Add((byte)(endDate.Year - 2000));
            msg.Add((byte)endDate.Month);
            msg.Add((byte)endDate.Day);
            // Checksum slot, filled once the list is complete.
            msg.Add(0x00);
            msg.Add(0x03);
            msg[msg.Count - 2] = CalculateChecksum(msg.ToArray());
            return new Payload(msg.ToArray(), "AddTimeZone");
        }


        /// <summary>
        /// Eight data bytes in this order: open-time low byte, out time, two-way detection,
        /// open-too-long alarm, open-time high byte, output flags and the two alarm-time bytes. The
        /// two halves of opentime are therefore not adjacent.
        /// </summary>
        public static Payload DoorParameter(
            byte doorNo, // doorNo
            short opentime, // open time
            byte outtime,
            bool alarmOpenTooLong,
            bool twoWayDetection,
            bool outputDoorAlarm,
            bool outputDoorOpenTooLong,
            bool outputInvalidCard,
            bool outputInvalidTime,
            short alarmTime
            )
        {
            var msg = new List<byte>();
            msg.Add(0x02);
            msg.Add(RandomByte());
            msg.Add((byte)InstructionLookup.DoorParameter);
            msg.Add(0x00);
            msg.Add(doorNo);
            msg.Add(0x08);
            msg.Add(0x00);
            msg.Add(SplitByteLowHigh(opentime)[0]);
            msg.Add(outtime);
            msg.Add(Convert.ToByte(twoWayDetection));
            msg.Add(Convert.ToByte(alarmOpenTooLong));
            msg.Add(SplitByteLowHigh(opentime)[1]);
            // Output flags are door alarm 0x01, open too long 0x02, invalid card 0x04 and invalid
            // time 0x08, so door alarm with invalid card gives 0x05.
            msg.Add(
                Convert.ToByte(
                    (outputDoorAlarm ? 0x01 : 0x00) +
                    (outputDoorOpenTooLong ? 0x02 : 0x00) +
                    (outputInvalidCard ? 0x04 : 0x00) +
                    (outputInvalidTime ? 0x08 : 0x00)
                    )
                );
            msg.AddRange(SplitByteLowHigh(alarmTime));
            msg.Add(0x00);
            msg.Add(0x03);
            msg[msg.Count - 2] = CalculateChecksum(msg.ToArray());
            return new Payload(msg.ToArray(), $"DoorParameter[{doorNo}]");
        }
        /// <summary>
        /// Seven data bytes: interlocking, fire time and alarm time as low-high pairs, then two
        /// password bytes. The door byte stays zero.
        /// </summary>
        public static Payload ControllerParameter(
            short fireTime,
            short alarmTime,
            byte interlocking, // 0=none, 1=1&2 interlocked, 2 =1-4 interlocked
            int password
            )
        {
            var msg = new List<byte>();
            msg.Add(0x02);
            msg.Add(RandomByte());
            msg.Add((byte)InstructionLookup.ControllerParameter);
            msg.Add(0x00);
            msg.Add(0x00);
            msg.Add(0x07);
            msg.Add(0x00);
            msg.Add(interlocking);
            msg.AddRange(SplitByteLowHigh(fireTime));
            msg.AddRange(SplitByteLowHigh(alarmTime));
            // A negative password sends 0xFF 0xFF. Otherwise the first four decimal digits are
            // read in pairs as hex, so 1234 becomes 0x12 0x34. Digits 8 or 9 inside a pair, such
            // as 1289, still parse as hex and give 0x89. Fewer than four digits are padded with
            // leading zeros, so 123 becomes 0x01 0x23.
            if (password >= 0)
            {
                // A digit pair parses to at most 0x99, which always fits Convert.ToByte.
                msg.Add(Convert.ToByte(int.Parse(password.ToString("D4").Substring(0, 2), System.Globalization.NumberStyles.HexNumber)));
                msg.Add(Convert.ToByte(int.Parse(password.ToString("D4").Substring(2, 2), System.Globalization.NumberStyles.HexNumber)));
            }
            else
            {
                msg.Add(0xff);
                msg.Add(0xff);
            }

            msg.Add(0x00);
            msg.Add(0x03);
            msg[msg.Count - 2] = CalculateChecksum(msg.ToArray());
            return new Payload(msg.ToArray(), "ControllerParameter");
        }
        public static Payload OpenDoor(byte doorNo)
        {
            var msg = new byte[] {
                0x02, RandomByte(), (byte)InstructionLookup.OpenDoor, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x03
            };
            // The door number is set in the fifth byte before the checksum is taken, so the
            // checksum covers it. The data length stays zero.
            msg[4] = doorNo;
            msg[msg.Length - 2] = CalculateChecksum(msg);
            return new Payload(msg, $"OpenDoor[{doorNo}]");
        }
        public static Payload OpenDoorLong(byte doorNo)
        {
            var msg = new byte[] {
                0x02, RandomByte(), (byte)InstructionLookup.OpenDoorLong, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x03
            };
            msg[4] = doorNo;
            msg[msg.Length - 2] = CalculateChecksum(msg);
            return new Payload(msg, $"OpenDoorLong[{doorNo}]");
        }
        public static Payload CloseDoor(byte doorNo)
        {
            var msg = new byte[] {
                0x02, RandomByte(), (byte)InstructionLookup.CloseDoor, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x03
            };
            msg[4] = doorNo;
            msg[msg.Length - 2] = CalculateChecksum(msg);
            return new Payload(msg, $"CloseDoor[{doorNo}]");
        }
        public static Payload LockDoor(byte doorNo, bool locked)
        {
            // One data byte, which is 1 when locked is true and 0 when it is false.
            var msg = new byte[] {
                0x02, RandomByte(), (byte)InstructionLookup.LockDoor, 0x00, 0x00, 0x01, 0x00, Convert.ToByte(locked), 0x00,
                0x03
            };
            msg[4] = doorNo;
            msg[msg.Length - 2] = CalculateChecksum(msg);
            return new Payload(msg, (locked ? "LockDoor" : "UnlockDoor") + $"[{doorNo}]");

        }

        public static Payload DeleteAllCards()
        {
            var msg = new byte[] {
                0x02, RandomByte(), (byte)InstructionLookup.DeleteAllCards, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x03
            };
            msg[msg.Length - 2] = CalculateChecksum(msg);
            return new Payload(msg, "DeleteAllCards");
        }
        public static Payload SetFireAlarm(bool enabled)
        {
            // Two data bytes, the inverted flag and a zero, make an eleven-byte frame. SetAlarm
            // below uses the same layout.
            var msg = new byte[] {
                0x02, RandomByte(), (byte)InstructionLookup.FireAlarmOutput, 0x00, // cmd
                0x00, 0x02, 0x00, // data length
                Convert.ToByte(!enabled), // fire alarm 0=enable, 1=disable
                0x00, 0x00, 0x03
            };
            msg[msg.Length - 2] = CalculateChecksum(msg);
            return new Payload(msg, enabled ? "SetFireAlarm" : "ClearFireAlarm");
        }
        public static Payload SetAlarm(bool enabled)
        {
            var msg = new byte[] {
                0x02, RandomByte(), (byte)InstructionLookup.AlarmOutput, 0x00, // cmd
                0x00, 0x02, 0x00, // data length
                Convert.ToByte(!enabled), // alarm state, 0=enabled, 1= disabled
                0x00, 0x00, 0x03
            };
            msg[msg.Length - 2] = CalculateChecksum(msg);
            return new Payload(msg, enabled ? "SetAlarm" : "ClearAlarm");
        }
        /// <summary>
        /// cardId is one-based and is sent zero-based, low byte first. Card 300 becomes 299 and is
        /// sent as 0x2B, 0x01, while card 0 becomes -1 and is sent as 0xFF, 0xFF.
        /// </summary>
        public static Payload UpdateCardState(int cardId, bool enabled)
        {
            cardId--;
            byte lowerCardId = (byte)(cardId);
            byte higherCardId = (byte)(cardId >> 8);
            // Data length 4 covers the two id bytes, the enabled flag (1 or 0) and a zero byte.
            var msg = new byte[] {
                0x02, RandomByte(), (byte)InstructionLookup.UpdateCardState, 0x00, // cmd
                0x00, 0x04, 0x00, // data length
                lowerCardId, higherCardId,
                Convert.ToByte(enabled),
                0x00, 0x00, 0x03
            };
            msg[msg.Length - 2] = CalculateChecksum(msg);
            return new Payload(msg, enabled ? "UpdateCardState=1" : "UpdateCardState=0");
        }
        public static Payload SyncTime()
        {
            // Seven data bytes of local time, with the second first and the year last, the year
            // counted from 2000.
            var msg = new byte[] {
                0x02,
                0x00, // Random
                (byte)InstructionLookup.TimeSync,
                0x00,
                0x00,
                0x07, 0x00, // Data Length
                0x00, // second
                0x00, // minute
                0x00, // hour
                0x00, // day of week
                0x00, // day
                0x00, // month
                0x00, // year
                0x00, // checksum
                0x03
                };
            // Every field is read from one clock reading, so a roll-over cannot mix two moments.
            DateTime now = DateTime.Now;
            msg[1] = RandomByte();
            msg[7] = (byte)now.Second;
            msg[8] = (byte)now.Minute;
            msg[9] = (byte)now.Hour;
            // DayOfWeek counts Sunday as 0, so adding one sends Sunday as 1 and Saturday as 7.
            msg[10] = (byte)((int)now.DayOfWeek + 1);
            msg[11] = (byte)now.Day;
            msg[12] = (byte)now.Month;
            msg[13] = (byte)(now.Year - 2000);
            msg[msg.Length - 2] = CalculateChecksum(msg);
            return new Payload(msg, "SyncTime");

        }


        /// <summary>
        /// One card for BatchAddCards. pin is a string of hex digits, authDoor needs at least four
        /// bytes, and valid supplies the expiry fields only when the controller supports card
        /// validity.
        /// </summary>
        public class CardDetails
        {
            public int cardNum { get; set; }
            public string pin { get; set; }
            public byte[] authDoor { get; set; }
            public DateTime valid { get; set; }
        }

        /// <summary>
        /// cardId is the one-based id of the first card and is sent zero-based, and instructionNum
        /// is sent as two bytes, low first. The card count is a single byte, so Convert.ToByte
        /// throws OverflowException for more than 255 cards.
        /// </summary>
        public static Payload BatchAddCards(List<CardDetails> cards, IControllerV2 controller, int cardId = 0x01, int instructionNum = 1)
        {
            cardId--;
            var msg = new List<byte>{
                0x02, RandomByte(), (byte)InstructionLookup.AddCards,
                0x00,
                0x00, 0x00, 0x00, // data length
                (byte)(instructionNum), (byte)(instructionNum >> 8), // instruction number
                Convert.ToByte(cards.Count), // number of cards
                (byte)(cardId), (byte)(cardId >>8 ) // start card ID
            };
            for (int z = 0; z < cards.Count; z++)
            {
                var card = cards[z];
                // BitConverter uses the platform's byte order, which is low byte first on
                // little-endian machines.
                var cardNumBytes = System.BitConverter.GetBytes(card.cardNum); // card number
                var cardRecord = new List<byte> {
                    cardNumBytes[0], cardNumBytes[1], cardNumBytes[2], cardNumBytes[3] // card number
                };
                var pin = "";
                if (card.pin != null)
                {
                    pin = card.pin;
                }
                // The PIN is padded with F to eight hex digits, so null gives FFFFFFFF and 1234
                // gives 1234FFFF. That is sent as 0x12 0x34, followed by 0xFF 0xFF when PINs are
                // four bytes. Longer PINs use only their first eight digits, and a non-hex digit
                // makes int.Parse throw FormatException.
                var missing = 8 - pin.Length;
                for (int i = 0; i < missing; i++)
                {
                    pin += "F";
                }
                cardRecord.Add(Convert.ToByte(int.Parse(pin.Substring(0, 2), System.Globalization.NumberStyles.HexNumber))); // pin
                cardRecord.Add(Convert.ToByte(int.Parse(pin.Substring(2, 2), System.Globalization.NumberStyles.HexNumber)));
                // Controller flags set the record size: four card bytes, two or four PIN bytes,
                // four door bytes, five optional expiry bytes and eight optional name bytes. That
                // gives 10 to 25 bytes per card.
                if (controller.Functions.PinHas4Bytes)
                {
                    cardRecord.Add(Convert.ToByte(int.Parse(pin.Substring(4, 2), System.Globalization.NumberStyles.HexNumber)));
                    cardRecord.Add(Convert.ToByte(int.Parse(pin.Substring(6, 2), System.Globalization.NumberStyles.HexNumber)));
                }

                cardRecord.Add(card.authDoor[0]); // door 4 access rights
                cardRecord.Add(card.authDoor[1]); // door 3 access rights
                cardRecord.Add(card.authDoor[2]); // door 2 access rights
                cardRecord.Add(card.authDoor[3]); // door 1 access rights

                if (controller.Functions.CardValidity)
                {
                    // Expiry is sent as the year from 2000, then month, day, hour and minute.
                    // Seconds are dropped.
                    cardRecord.Add((byte)(card.valid.Year - 2000));// expiry year
                    cardRecord.Add((byte)(card.valid.Month));// expiry month
                    cardRecord.Add((byte)(card.valid.Day));// expiry day
                    cardRecord.Add((byte)(card.valid.Hour));// expiry hour
                    cardRecord.Add((byte)(card.valid.Minute));// expiry minute
                }
                if (controller.Functions.NameFunction)
                {
                    // Eight zero bytes fill the name field.
                    cardRecord.AddRange(new byte[8]);
                }
                msg.AddRange(cardRecord);
            }
            // Counted before the closing 0x00 0x03 is added, minus the seven header bytes, so the
            // length spans the instruction number through the last record. For example, one card
            // with a two-byte PIN and no optional fields gives 12 + 10 = 22 bytes, so the length
            // is 15, sent as 0x0F, 0x00.
            msg[5] = (byte)(msg.Count - 7); // low byte of data length
            msg[6] = (byte)((msg.Count - 7) >> 8); // high byte of data length
            msg.AddRange(new byte[] { 0x00, 0x03 });
            msg[msg.Count - 2] = CalculateChecksum(msg.ToArray());
            return new Payload(msg.ToArray(), "BatchAddCards");


        }

    }
}
