/*
 * Builds byte frames for a lift controller and returns each one wrapped in a Payload with a short
 * label. Every frame has the form 02, a random byte, a command byte from InstructionLookup,
 * address 00, door, a little-endian data length, the data, an XOR checksum and 03. Variable-length
 * commands assemble the data first, then prepend the header from BuildHeaderBytes so that its
 * length counts only the data, then append BuildTailBytes, whose checksum covers header and data.
 * Fixed frames are written in full with a placeholder checksum, which CalculateChecksum with its
 * default offset fills in afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using AccessControlLibrary.Common;

namespace AccessControlLibrary.LiftController.Depricated
{
    public static class Instruction
    {
        /*----Local Enumerations----*/
        public enum InstructionLookup
        {
            /// <summary>
            /// Each value is cast to byte and sent as the frame's command byte, so values must stay
            /// within 0–255.
            /// </summary>
            [Description("Reset Controller")]
            ResetController = 4,
            [Description("Restart Controller")]
            RestartController = 5,
            [Description("Sync Time & Date")]
            TimeSync = 7,
            [Description("Add a Time zone")]
            AddTimeZone = 13,
            [Description("Delete all Time zones")]
            ClearAllTimeZones = 15,
            [Description("Delete Card")]
            DeleteLiftCard = 18,
            [Description("Delete all Cards")]
            DeleteAllCards = 23,
            [Description("Set Fire Alarm Output")]
            FireAlarmOutput = 25,
            [Description("Open a Door")]
            OpenDoor = 44,
            /// <summary>
            /// Written in hex, unlike the others; no builder in this class sends these two.
            /// </summary>
            [Description("Card Swipe Event")]
            CardSwipeRecord = 0x53,
            [Description("Controller Heartbeat Event")]
            ControllerState = 0x56,
            [Description("Add a Card")]
            AddCard = 98,
            [Description("Set Parameter")]
            SetParameter = 99,
            [Description("Update Card State")]
            UpdateCardState = 102
        }

        /// <summary>
        /// Values are cast to byte and sent as AddTimeZone's verification byte; the member order
        /// does not follow the numeric values.
        /// </summary>
        public enum VerificationMode
        {
            [Description("Card")]
            SingleCard = 1,
            [Description("PIN")]
            Pin = 8,
            [Description("Card or PIN")]
            CardOrPin = 9,
            [Description("Card & PIN")]
            CardAndPin = 2,
            [Description("First Card")]
            FirstCard = 16,
            [Description("Double Card")]
            DoubleCard = 4,
            [Description("Alarm Timer")]
            AlarmTimer = 7,
            [Description("Door Timer")]
            DoorTimer = 3
        };

        #region Structure
        
        /**
        The header is the first bytes of command sequence - standard across all controller interactions
        
        Reset (04h) Header:         02 RND CMD ADDR DOOR  LENL LENH 
                                    02 34  04  00    00    00   00

        Restart (05h) Header:       02 RND CMD ADDR DOOR  LENL LENH 
                                    02 14  05  00    00    00   00

        Time Sync (07h) Header:     02 RND  CMD  ADDR  DOOR LENL LENH
                                    02 FA   07   00    00   07   00
        
        Delete all users (17h) Hdr: 02 RND CMD ADDR DOOR  LENL LENH 
                                    02 20  17  00    00    00   00

        SetParameter(63h) Header:   02 RND CMD ADDR DOOR  LENL LENH           
                                    02 19   63  00   00    0F   00


        */
        #endregion
        
        #region CoreFunctions

        private static List<byte> BuildHeaderBytes(InstructionLookup instruction, int dataLength)
        {
            // Seven bytes: start marker, random byte, command, address 00, door 00, then the data
            // length low byte first, e.g. a length of 7 gives 07 00; above 65535 the upper bits
            // are lost.
            return new List<byte>
            {
                (byte)0x02,
                RandomByte(),
                (byte)instruction,
                (byte)0x00,
                (byte)0x00,
                (byte)dataLength,
                (byte)(dataLength >> 8)
            };
        }

        private static List<byte> BuildTailBytes(byte[] data)
        {
            // Uses offset 0, so the checksum covers every byte passed in; callers pass header plus
            // data before the tail exists, and 03 closes the frame.
            return new List<byte>
            {
                CalculateChecksum(data, 0),
                (byte)0x03
            };
        }

        /// <summary>
        /// Hex digits with no separators, e.g. { 0x0A, 0xFF } gives "0AFF".
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:X2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// XORs the first Length + offset bytes: the default -2 suits a full frame whose last two
        /// bytes are checksum and 03, and 0 suits bytes with no tail yet. If Length + offset is
        /// zero or less, the result is 0.
        /// </summary>
        public static byte CalculateChecksum(byte[] msg, int offset = -2)
        {
            byte Checksum = 0;
            int n = msg.Length + offset;

            for (int i = 0; i < n; i++)
            {
                Checksum = (byte)(Checksum ^ msg[i]);
            }
            return Checksum;
        }

        /// <summary>
        /// Fills the second header byte; Next(0, 255) never returns 255, so the value is 0–254.
        /// </summary>
        private static byte RandomByte()
        {
            Random rnd = new Random();
            return Convert.ToByte(rnd.Next(0, 255));
        }

        #endregion

        #region ControllerFunctions

        /// <summary>
        /// Packs booleans least significant bit first, eight per byte, with the byte count rounded
        /// up; e.g. { true, false, true } gives 05, nine values give two bytes, and an empty array
        /// gives none.
        /// </summary>
        public static byte[] PackBoolsInByteArray(bool[] bools)
        {
            var bitCount = bools.Length;
            var byteCount = bitCount >> 3;
            if ((bitCount & 7) != 0) byteCount++;

            var result = new byte[byteCount];

            for (int index = 0; index < bools.Length; index++)
            {
                if (bools[index]) result[index >> 3] |= (byte)(1 << (index & 7));
            }

            return result;
        }

        #region GeneralInstructions
        /// <summary>
        /// Fixed frame with no data: length 00 00, and the checksum slot at index 7.
        /// </summary>
        public static Payload Reset()
        {
            byte[] Data = new byte[9] { 0x02, RandomByte(), (byte)InstructionLookup.ResetController, 0x00, 0x00, 0x00, 0x00, 0x00, 0x03 };
            // The default offset skips the checksum slot and the 03.
            Data[Data.Length - 2] = CalculateChecksum(Data);
            return new Payload(Data, "ResetController");
        }

        /// <summary>
        /// Same layout as Reset, with the restart command byte.
        /// </summary>
        public static Payload Restart()
        {
            byte[] Data = new byte[9] { 0x02, RandomByte(), (byte)InstructionLookup.RestartController, 0x00, 0x00, 0x00, 0x00, 0x00, 0x03 };
            Data[Data.Length - 2] = CalculateChecksum(Data);
            return new Payload(Data, "RestartController");
        }

        public static Payload SyncTime()
        {
            DateTime now = DateTime.Now;
            // DayOfWeek + 1 maps Sunday to 1 and Saturday to 7; the year is sent as years since
            // 2000, so 2024 becomes 24.
            List<byte> Data = new List<byte>()
            {
                Convert.ToByte(now.Second),
                Convert.ToByte(now.Minute),
                Convert.ToByte(now.Hour),
                Convert.ToByte(now.DayOfWeek + 1),
                Convert.ToByte(now.Day),
                Convert.ToByte(now.Month),
                Convert.ToByte(now.Year - 2000)
            };

            // The header goes in after the data so that its length is the data count, 7 here.
            Data.InsertRange(0, BuildHeaderBytes(InstructionLookup.TimeSync, Data.Count));
            Data.AddRange(BuildTailBytes(Data.ToArray()));
            return new Payload(Data.ToArray(), "SyncTime");
        }

        /// <summary>
        /// Data: alarm flags, first-floor delay and open time as 16-bit little-endian values,
        /// duress password, group, direct flag, then the output directions packed eight per byte,
        /// so the frame length depends on the length of outputDirection.
        /// </summary>
        public static Payload SetLiftParameter
        (
            bool alarmEvent_InvalidCard,
            bool alarmEvent_InvalidTime,
            short firstFloorDelay, //  (m)
            short openTime, //  (s)
            int duressPassword,
            byte group,
            bool direct,
            bool[] outputDirection
        )
        {
            List<byte> Data = new List<byte>();

            // The invalid-card alarm sets bit 2 (4) and the invalid-time alarm sets bit 3 (8);
            // both together give 0C.
            Data.Add(Convert.ToByte((alarmEvent_InvalidCard ? 4 : 0) + (alarmEvent_InvalidTime ? 8 : 0)));
            // Each short is cut to two bytes, low byte first; e.g. 300 gives 2C 01.
            Data.AddRange(new byte[2] { (byte)firstFloorDelay, (byte)(firstFloorDelay >> 8) });
            Data.AddRange(new byte[2] { (byte)openTime, (byte)(openTime >> 8) });

            // The decimal digits are re-read as hex, so 1234 becomes 12h 34h. Fewer than four digits
            // are padded with leading zeros, and only the first four are used. A negative value
            // sends FF FF.
            if (duressPassword >= 0)
            {
                Data.Add(Convert.ToByte(Int32.Parse((duressPassword.ToString("D4")).Substring(0, 2), System.Globalization.NumberStyles.HexNumber)));
                Data.Add(Convert.ToByte(Int32.Parse((duressPassword.ToString("D4")).Substring(2, 2), System.Globalization.NumberStyles.HexNumber)));
            }
            else
            {
                Data.Add(0xFF);
                Data.Add(0xFF);
            }

            Data.Add(group);
            // true sends 01 and false sends 00.
            Data.Add(Convert.ToByte(direct));

            // A null outputDirection makes PackBoolsInByteArray throw when it reads Length.
            Data.AddRange(PackBoolsInByteArray(outputDirection));

            Data.InsertRange(0, BuildHeaderBytes(InstructionLookup.SetParameter, Data.Count));
            Data.AddRange(BuildTailBytes(Data.ToArray()));

            return new Payload(Data.ToArray(), "ControllerParameter");
        }

        public static Payload OpenDoor(Byte doorNo)
        {
            // The door number goes in the header's door byte, not in the data.
            byte[] Data = new byte[9] { 0x02, RandomByte(), (byte)InstructionLookup.OpenDoor, 0x00, 0x00, 0x00, 0x00, 0x00, 0x03 };
            Data[4] = doorNo;
            // The door byte is set before the checksum is taken, so the checksum includes it.
            Data[Data.Length - 2] = CalculateChecksum(Data);
            return new Payload(Data, "OpenDoor[" + doorNo + "]");
        }

        #endregion

        #region CardManagement
        /// <summary>
        /// Data: card ID (3 bytes), card number (4), PIN (4), packed authority bits, eight zero
        /// bytes, enabled flag, time-zone bytes, then expiry year, month, day, hour and minute.
        /// </summary>
        public static Payload AddCard
        (
            int cardId,
            int cardNum,
            bool[] authority,
            string pin = "",
            bool[] timezone = null,
            byte enabled = 0x01,
            DateTime? valid = null
        )

        {
            // The ID is sent one lower than given, so 1 goes out as 00 00 00, and 0 becomes -1 and
            // goes out as FF FF FF.
            cardId--;
            List<byte> Data = new List<byte>();
            // The ID is big-endian, while the card number on the next line is little-endian; e.g.
            // cardNum 0x00123456 sends 56 34 12 00.
            Data.AddRange(new byte[3] { (byte)(cardId >> 16), (byte)(cardId >> 8), (byte)cardId });
            Data.AddRange(new byte[4] { (byte)cardNum, (byte)(cardNum >> 8), (byte)(cardNum >> 16), (byte)(cardNum >> 24) });

            String paddedPin = "";
            if (pin != null)
                paddedPin = pin;

            // Pads to eight characters with F, so "1234" becomes "1234FFFF" and sends 12 34 FF FF,
            // and an empty or null PIN sends FF FF FF FF. A longer PIN keeps only its first eight
            // characters, and any character that is not a hex digit makes Int32.Parse throw.
            for (int i = 8 - paddedPin.Length; i > 0; i--)
            {
                paddedPin += "F";
            }

            Data.Add(Convert.ToByte(Int32.Parse(paddedPin.Substring(0, 2), System.Globalization.NumberStyles.HexNumber)));
            Data.Add(Convert.ToByte(Int32.Parse(paddedPin.Substring(2, 2), System.Globalization.NumberStyles.HexNumber)));
            Data.Add(Convert.ToByte(Int32.Parse(paddedPin.Substring(4, 2), System.Globalization.NumberStyles.HexNumber)));
            Data.Add(Convert.ToByte(Int32.Parse(paddedPin.Substring(6, 2), System.Globalization.NumberStyles.HexNumber)));

            // The length of authority decides how many bytes go in here.
            Data.AddRange(PackBoolsInByteArray(authority));
            Data.AddRange(new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 });

            Data.Add(enabled);

            // Time-zone bits are packed and then reversed, so the byte holding the
            // highest-numbered zones goes first; e.g. 16 values give two bytes, sent high byte
            // first.
            if (timezone != null)
            {
                byte[] timeZoneBytes = PackBoolsInByteArray(timezone);
                Data.AddRange(timeZoneBytes.Reverse());
            }
            else
            {
                // Default: only the first time zone is set, which packs to 01 00 and is sent as 00
                // 01.
                byte[] timeZoneBytes = PackBoolsInByteArray(new bool[]
                {
                    true,
                    false,
                    false,
                    false,
                    false,
                    false,
                    false,
                    false,
                    false,
                    false,
                    false,
                    false,
                    false,
                    false,
                    false,
                    false,
                });
                Data.AddRange(timeZoneBytes.Reverse());
            }

            // With no expiry given, the card is valid until 1 Jan 2099 23:59, sent as 99, 1, 1,
            // 23, 59 in decimal.
            valid = valid ?? new DateTime(2099, 1, 1, 23, 59, 0);
            Data.AddRange(new byte[5] { (byte)(valid.Value.Year - 2000), (byte)valid.Value.Month, (byte)valid.Value.Day, (byte)valid.Value.Hour, (byte)valid.Value.Minute });

            Data.InsertRange(0, BuildHeaderBytes(InstructionLookup.AddCard, Data.Count));
            Data.AddRange(BuildTailBytes(Data.ToArray()));

            // Writes the total frame length to the console.
            Console.WriteLine("Add Card: " + Data.Count + " bytes");

            return new Payload(Data.ToArray(), "AddCard");
        }

        /// <summary>
        /// The card ID is sent as given, in four bytes, most significant first.
        /// </summary>
        public static Payload DeleteCard(int cardId)
        {
            List<byte> Data = new List<byte>()
            {
                (byte)(cardId >> 24),
                (byte)(cardId >> 16),
                (byte)(cardId >> 8),
                (byte)cardId
            };
            Data.InsertRange(0, BuildHeaderBytes(InstructionLookup.DeleteLiftCard, Data.Count));
            Data.AddRange(BuildTailBytes(Data.ToArray()));
            return new Payload(Data.ToArray(), "DeleteCard");
        }

        /// <summary>
        /// Fixed frame like Reset, with no data.
        /// </summary>
        public static Payload DeleteAllCards()
        {
            byte[] Data = new byte[9] { 0x02, RandomByte(), (byte)InstructionLookup.DeleteAllCards, 0x00, 0x00, 0x00, 0x00, 0x00, 0x03 };
            Data[Data.Length - 2] = CalculateChecksum(Data);
            return new Payload(Data, "DeleteAllCards");
        }
        #endregion

        #region TimeZones
        /// <summary>
        /// Data is 12 bytes: slot, start and end hour and minute, day mask, verification mode, end
        /// date as years since 2000, month and day, group, then a trailing 00.
        /// </summary>
        public static Payload AddTimeZone
        (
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
            DateTime endDate,
            byte group
        )
        {
            List<byte> Data = new List<byte>();
            // pos is 1-based: 1 becomes slot 0, and 0 wraps to 255 through the byte cast.
            Data.Add((byte)(pos - 1));
            // Only the hours and minutes components are sent; any days or seconds in the TimeSpan
            // are dropped.
            Data.Add((byte)startTime.Hours);
            Data.Add((byte)startTime.Minutes);
            Data.Add((byte)endTime.Hours);
            Data.Add((byte)endTime.Minutes);

            // Day mask: Sunday is bit 0 through Saturday bit 6, and holiday is bit 7; e.g. Monday
            // to Friday gives 2+4+8+16+32 = 62.
            byte Days = 0;
            Days += (byte)(sunday ? 1 : 0);
            Days += (byte)(monday ? 2 : 0);
            Days += (byte)(tuesday ? 4 : 0);
            Days += (byte)(wednesday ? 8 : 0);
            Days += (byte)(thursday ? 16 : 0);
            Days += (byte)(friday ? 32 : 0);
            Days += (byte)(saturday ? 64 : 0);
            Days += (byte)(holiday ? 128 : 0);

            Data.Add(Days);

            Data.Add((byte)verification);

            Data.Add((byte)(endDate.Year - 2000));
            Data.Add((byte)(endDate.Month));
            Data.Add((byte)(endDate.Day));
            Data.Add(group);
            Data.Add(0x00);

            Data.InsertRange(0, BuildHeaderBytes(InstructionLookup.AddTimeZone, Data.Count));
            Data.AddRange(BuildTailBytes(Data.ToArray()));

            return new Payload(Data.ToArray(), "AddTimeZone");
        }

        public static Payload DeleteTimeZone(byte doorNo)
        {
            // The door number goes both in the header and as the single data byte (length 1), with
            // the checksum at index 8.
            byte[] Data = new byte[10] { 0x02, RandomByte(), (byte)InstructionLookup.ClearAllTimeZones, 0x00, doorNo, 0x01, 0x00, doorNo, 0x00, 0x03 };
            Data[Data.Length - 2] = CalculateChecksum(Data);
            return new Payload(Data, "DeleteTimeZone");
        }
        #endregion

        #region FireAlarm
        public static Payload SetFireAlarm(bool enabled)
        {
            // Two data bytes: 00 when the alarm output is enabled and 01 when it is disabled, then
            // 00; the checksum lands at index 9.
            byte[] Data = new byte[11] { 0x02, RandomByte(), (byte)InstructionLookup.FireAlarmOutput, 0x00, 0x00, 0x02, 0x00, Convert.ToByte(!enabled), 0x00, 0x00, 0x03 };
            Data[Data.Length - 2] = CalculateChecksum(Data);
            return new Payload(Data, enabled ? "SetFireAlarm" : "ClearFireAlarm");
        }
        #endregion

        #endregion
    }
}
