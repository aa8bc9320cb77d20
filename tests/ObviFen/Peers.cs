/*
 * Loopback helpers standing in for outside machines. FreePort picks an unused port. SmtpPeer runs
 * a minimal SMTP server on a background thread and records each login and each mail's text, which
 * tests read once the client has finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Concierge.Tests.ObviFen
{
    /// <summary>
    /// Small loopback peers playing the outside machines.
    /// </summary>
    internal static class Peers
    {
        public static int FreePort()
        {
            // Port 0 asks the OS for any free port; the listener is stopped at once so the caller
            // can bind that port itself.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// A mail server on 127.0.0.1 speaking enough SMTP (EHLO, AUTH LOGIN, MAIL, RCPT, DATA, QUIT)
    /// to take mails; it keeps each mail's text and each login.
    /// </summary>
    internal sealed class SmtpPeer : IDisposable
    {
        /// <summary>
        /// Bound to port 0; Port reads the port the OS assigned, which exists only after Start runs
        /// in the constructor.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Filled by the server thread; tests read it only after the sending call has returned.
        /// </summary>
        public readonly List<string> Mails = new List<string>();
        public readonly List<string> Logins = new List<string>();
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public SmtpPeer()
        {
            _listener.Start();
            // A background thread does not keep the test process alive if the peer is left
            // undisposed.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // Clients are served one at a time; the next one is accepted only after the
                    // current one sends QUIT or closes.
                    using (TcpClient client = _listener.AcceptTcpClient())
                    {
                        StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                        StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                        writer.WriteLine("220 peer");
                        for (string line = reader.ReadLine(); line != null && !line.StartsWith("QUIT"); line = reader.ReadLine())
                        {
                            string[] words = line.Split(' ');
                            if (words[0] == "EHLO")
                            {
                                writer.WriteLine("250-peer");
                                writer.WriteLine("250 AUTH LOGIN");
                            }
                            else if (words[0] == "AUTH")
                            {
                                // With just "AUTH LOGIN", the username arrives on its own line
                                // after a challenge; with a third word, it came inline as an
                                // initial response. Either way, the password follows the second
                                // challenge.
                                if (words.Length < 3)
                                    writer.WriteLine("334 VXNlcm5hbWU6");
                                string user = Decode(words.Length < 3 ? reader.ReadLine() : words[2]);
                                writer.WriteLine("334 UGFzc3dvcmQ6");
                                // Both parts are base64-decoded and stored as "user:password", the
                                // form the mail test looks for.
                                Logins.Add(user + ":" + Decode(reader.ReadLine()));
                                writer.WriteLine("235 accepted");
                            }
                            else if (words[0] == "DATA")
                            {
                                writer.WriteLine("354 go ahead");
                                StringBuilder mail = new StringBuilder();
                                // Lines up to the lone "." terminator are kept as received,
                                // headers included, so tests can search the text for To, From and
                                // Subject lines.
                                for (line = reader.ReadLine(); line != "."; line = reader.ReadLine())
                                    mail.AppendLine(line);
                                Mails.Add(mail.ToString());
                                writer.WriteLine("250 queued");
                            }
                            else
                                writer.WriteLine("250 ok");
                        }
                        writer.WriteLine("221 bye");
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private static string Decode(string base64) => Encoding.UTF8.GetString(Convert.FromBase64String(base64));

        /// <summary>
        /// Stopping the listener makes the blocked AcceptTcpClient throw, which ends the server
        /// thread through the catch in Serve.
        /// </summary>
        public void Dispose() => _listener.Stop();
    }
}
