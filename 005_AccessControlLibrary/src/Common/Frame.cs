using System;
using System.Text;

namespace AccessControlLibrary.Common
{
    /// <summary>
    /// One controller frame: header, variable data and a two-byte trailer, plus the parsed copy and
    /// the state the receive loop fills in.
    /// </summary>
    public class Frame
    {
        /// <summary>
        /// Header, Data and Trailer bytes in receive order, as fed to the checksum check.
        /// </summary>
        public byte[] RawFrame;
        /// <summary>
        /// Seven bytes: start marker, random, command, address, door, then the two length bytes;
        /// the last byte gives the Data length.
        /// </summary>
        public byte[] Header;
        /// <summary>
        /// 2 byte frame
        /// </summary>
        public byte[] Trailer;
        /// <summary>
        /// Set only once a trailer has arrived; true when the computed checksum matches the first
        /// trailer byte. Frames that stay false are dropped.
        /// </summary>
        public bool isVerified;

        /// <summary>
        /// Arbitrary data content frame
        /// </summary>
        public byte[] Data;
        /// <summary>
        /// Structured data 
        /// </summary>
        public Structure OrganisedData;

        /// <summary>
        /// Service type you want to execute, each has its corresponding check code.
        /// </summary>
        public object Instruction { get; set; }

        /// <summary>
        /// Each channel is independent, the corresponding element is 1, the channel is invalid, 
        /// the value is 0. bit0-bit1 represents the buzzer control, bit0 is the seventh byte, 
        /// if it is 1 the buzzer is allowed to beep, 0 disables the buzzer beep; bit1 is the 
        /// seventh byte If it is 1, the buzzer alarm is allowed, 0 disables the buzzer
        /// </summary>
        public byte Command { get; set; }

        public byte Coil { get; set; }

        public bool Status;

        /// <summary>
        /// For a one-byte reply, 0x06 in the data sets this true and 0x15 sets it false. The Ack
        /// methods also set it after writing their reply.
        /// </summary>
        public bool Acknowledged;

        /// <summary>
        /// Description of service type.
        /// </summary>
        public string InstructionExplanation { get; set; }

        /// <summary>
        /// True:- When the instruction is to return the state of three light-emitting diodes,
        /// the fifth byte is the current light-emitting diode state, 1 on, and 0 off.
        /// False: Every time the gateway sends a command, the corresponding line number is returned.
        /// The sixth byte is the status returned. 1 is ok, 0 is no response, and 5 is no response.
        /// </summary>
        public bool isSpecific { get; set; }

        public override string ToString()
        {
            try
            {
                StringBuilder str = new StringBuilder();

                str.Append('\n');
                str.Append("Header: ");
                foreach (byte item in Header)
                {
                    str.Append($" {item}");
                }
                str.AppendLine();

                str.AppendLine("Data");
                foreach (byte item in Data)
                {
                    str.Append($" {item}");
                }
                str.AppendLine();

                str.AppendLine("Trailer");
                foreach (byte item in Trailer)
                {
                    str.Append($" {item}");
                }
                str.AppendLine();
                str.AppendLine("Ack: " + Acknowledged.ToString());
                str.AppendLine();

                return str.ToString();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Analytically organises data into labelled structure from received array of bytes
        /// </summary>
        public struct Structure
        {
            /// <summary>
            /// Taken from header byte 1 and echoed back unchanged in every acknowledgement.
            /// </summary>
            public byte Random;

            /// <summary>
            /// Service type. It is the eighth byte. It is the combination of command and parameter. 
            /// It is a service command that sends Modbus to the gateway. The gateway will dismantle 
            /// this instruction and execute the related instructions of relay output and input status query.
            /// </summary>
            public byte Command;

            /// <summary>
            /// Address count. Polling count from 0.
            /// </summary>
            public byte Address;

            /// <summary>
            /// Channel number. The specific channel number of the instruction. 
            /// Range is from 0 to 0xff (0 to 255)
            /// </summary>
            public byte Door;

            /// <summary>
            /// The length of the "parameters" information in the communication frame. 
            /// If the content of the frame is from the second byte to the checksum, 
            /// the length is lengthH=1 and lengthL=0; if it is anything else (that is, 
            /// returning the input status of 16 switches), the length is lengthH=0 and lengthL=3.
            /// </summary>
            public byte LengthH;

            /// <summary>
            /// The length of the "parameters" information in the communication frame. 
            /// If the content of the frame is from the second byte to the checksum, 
            ///the length is lengthH=1 and lengthL=0; if it is anything else (that is,
            ///returning the input status of 16 switches), the length is lengthH=0 and lengthL=3.
            /// </summary>
            public byte LengthL;

            /// <summary>
            /// A set of bytes in a frame of data can analyse whether the sent data is wrong, 
            /// that is, during the transmission process, the correctness of the received data. 
            /// The content is non-negative checksum, which is the opposite of the sum of the
            /// values ​​of the second byte to the checksum (excluding the bytes themselves).
            /// </summary>
            public byte Checksum;

            /// <summary>
            /// Each bit represents a port switch indication. If the bit position is "1", it means closed; 
            /// if it is "0", it means off. bit0 is the first bit of port switch 1, and bit1 is the second 
            /// bit of port switch 2. In the order of the gateway, marking its relay number as L0, 
            /// L1, L2. The range of L1 is 0-0xff
            /// </summary>
            public byte[] Data;
        }
    }
}
