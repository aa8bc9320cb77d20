using System;

namespace AccessControlLibrary.Common
{
    /// <summary>
    /// One controller frame, split into header, data and trailer, alongside its raw bytes.
    /// </summary>
    public class Frame
    {
        public object Instruction { get; set; }
        public bool isVerified { get; set; }
        public bool Acknowledged { get; set; }
        public byte[] Header { get; set; }
        public byte[] Data { get; set; }
        public byte[] Trailer { get; set; }
        public byte[] RawFrame { get; set; }
        public Structure OrganisedData { get; set; }
        /// <summary>
        /// Per-field view following the header layout: random, command, address, door, length
        /// bytes.
        /// </summary>
        public class Structure
        {
            public byte Random { get; set; }
            public byte Command { get; set; }
            public byte Address { get; set; }
            public byte Door { get; set; }
            public byte LengthL { get; set; }
            public byte LengthH { get; set; }
            public Byte[] Data { get; set; }
            public byte Checksum { get; set; }
        }

    }
}
