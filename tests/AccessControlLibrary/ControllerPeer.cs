using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Concierge.Tests.AccessControlLibrary
{
    /// <summary>
    /// Plays a door or lift controller on 127.0.0.1: takes the library's connection, sends frames
    /// (each in one write) and reads the frames the library sends back.
    /// </summary>
    internal sealed class ControllerPeer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private TcpClient _client;
        private NetworkStream _stream;

        public ControllerPeer()
        {
            _listener.Start();
        }

        public IPEndPoint EndPoint => new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)_listener.LocalEndpoint).Port);

        public void Accept()
        {
            Task<TcpClient> accept = _listener.AcceptTcpClientAsync();
            Assert(accept.Wait(TimeSpan.FromSeconds(10)), "the library did not connect");
            _client = accept.Result;
            _stream = _client.GetStream();
            _stream.ReadTimeout = 10000;
        }

        /// <summary>
        /// A controller frame as the library reads it: 02, random, command, address, door, 00, data
        /// length, data, XOR of every byte before it, 03.
        /// </summary>
        public static byte[] Frame(byte command, byte random, byte address, byte door, params byte[] data)
        {
            byte[] frame = new byte[9 + data.Length];
            frame[0] = 0x02;
            frame[1] = random;
            frame[2] = command;
            frame[3] = address;
            frame[4] = door;
            frame[6] = (byte)data.Length;
            data.CopyTo(frame, 7);
            frame[frame.Length - 2] = Xor(frame, frame.Length - 2);
            frame[frame.Length - 1] = 0x03;
            return frame;
        }

        public static byte Xor(byte[] bytes, int count)
        {
            byte sum = 0;
            for (int i = 0; i < count; i++)
                sum ^= bytes[i];
            return sum;
        }

        public void Send(byte[] frame)
        {
            _stream.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// Reads one frame of the library (length low byte first at 5 and 6) and checks its start,
        /// checksum and end bytes.
        /// </summary>
        public byte[] Read()
        {
            byte[] header = ReadExactly(7);
            int length = header[5] + (header[6] << 8);
            byte[] frame = new byte[7 + length + 2];
            header.CopyTo(frame, 0);
            ReadExactly(length + 2).CopyTo(frame, 7);
            Assert(frame[0] == 0x02 && frame[frame.Length - 1] == 0x03, "frame not framed by 02 and 03");
            Assert(frame[frame.Length - 2] == Xor(frame, frame.Length - 2), "wrong checksum");
            return frame;
        }

        /// <summary>
        /// True once the library has closed its end within the time given.
        /// </summary>
        public bool WaitClosed(TimeSpan timeout)
        {
            _stream.ReadTimeout = (int)timeout.TotalMilliseconds;
            try
            {
                return _stream.Read(new byte[64], 0, 64) == 0;
            }
            catch (IOException)
            {
                return false;
            }
        }

        private byte[] ReadExactly(int count)
        {
            byte[] bytes = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = _stream.Read(bytes, read, count - read);
                Assert(n > 0, "the library closed the connection");
                read += n;
            }
            return bytes;
        }

        private static void Assert(bool condition, string message)
        {
            if (!condition)
                throw new InvalidOperationException(message);
        }

        public void Dispose()
        {
            _client?.Close();
            _listener.Stop();
        }
    }
}
