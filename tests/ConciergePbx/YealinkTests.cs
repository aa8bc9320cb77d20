/*
 * Checks the desk-phone helper from both sides. As an HTTP client, it sends action-URI commands to
 * a handset's web interface. An HttpListener plays that interface and records each request's Basic
 * login and path. As an HTTP server, it serves the phone book built by Directory.UpdatePhoneBook,
 * which the last test downloads and parses. FreePort finds loopback ports by binding port 0 and
 * releasing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using ConciergeDatabase.v2.Directory;
using ConciergeDeskPhone;
using Xunit;

namespace Concierge.Tests.ConciergePbx
{
    public class YealinkTests
    {
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void CallEndThenCallViaPhone_ReachTheHandsetWebInterfaceWithItsLogin()
        {
            // The handset's web interface: action URIs need the admin login (Basic).
            int port = FreePort();
            // The Basic scheme makes the listener demand a login, so the recorded user and
            // password show that the credentials reached the handset.
            var handset = new HttpListener { AuthenticationSchemes = AuthenticationSchemes.Basic };
            handset.Prefixes.Add("http://127.0.0.1:" + port + "/");
            handset.Start();
            var received = new List<string>();
            handset.BeginGetContext(Handle, null);
            // Records one request with its login and raw URL, closes an empty response and re-arms
            // BeginGetContext so the next request is caught too. The lock guards the list shared
            // with the test thread.
            void Handle(IAsyncResult ar)
            {
                HttpListenerContext context = handset.EndGetContext(ar);
                var identity = (HttpListenerBasicIdentity)context.User.Identity;
                lock (received) { received.Add(identity.Name + ":" + identity.Password + " " + context.Request.RawUrl); }
                context.Response.Close();
                handset.BeginGetContext(Handle, null);
            }

            var yealink = new Yealink("127.0.0.1", FreePort());
            string phone = "127.0.0.1:" + port;
            var login = new NetworkCredential("admin", "desk-pass");

            Assert.True(yealink.SendActionUriCommand(Yealink.ActionUri.CallEnd, phone, login));
            Assert.True(yealink.CallViaPhone(phone, "1001@127.0.0.1", "1000@127.0.0.1", login));

            // Exactly two requests are expected, in call order: first the CallEnd key, then the
            // dial request carrying the number and the outgoing URI.
            handset.Stop();
            Assert.Equal(new[] { "admin:desk-pass /servlet?key=CallEnd",
                                 "admin:desk-pass /servlet?key=number=1001@127.0.0.1&outgoing_uri=1000@127.0.0.1" }, received);
        }

        [Fact]
        public void ActionUri_ToAHandsetThatDoesNotAnswer_ReturnsFalse()
        {
            var yealink = new Yealink("127.0.0.1", FreePort());

            // The handset address is a freshly freed port with no listener. The request cannot
            // complete, and the method must return false rather than throw.
            Assert.False(yealink.SendActionUriCommand(Yealink.ActionUri.CallEnd, "127.0.0.1:" + FreePort(), new NetworkCredential("admin", "admin")));
        }

        [Fact]
        public void PhoneBook_ServedAfterUpdatePhoneBook_ListsEachResidentByExtension()
        {
            var residents = new List<ResidentData> { new ResidentData(), new ResidentData() };
            residents[0]._resident.Firstname = "Ada";
            residents[0]._resident.Surname = "Lovelace";
            residents[0]._network.SipExtention = 1001;
            residents[1]._resident.Firstname = "Alan";
            // The ampersand checks that names are escaped in the served XML and read back exactly
            // as written.
            residents[1]._resident.Surname = "Turing & Co";
            residents[1]._network.SipExtention = 2002;
            int port = FreePort();
            var yealink = new Yealink("127.0.0.1", port);
            yealink.Start();
            try
            {
                // UpdatePhoneBook is static and is called after Start, and the next download must
                // already reflect it.
                ConciergeDeskPhone.Directory.UpdatePhoneBook(residents);

                string xml = new WebClient().DownloadString("http://127.0.0.1:" + port + Yealink.PhoneBookPath);

                XElement book = XDocument.Parse(xml).Root;
                Assert.Equal("YealinkIPPhoneDirectory", book.Name.LocalName);
                // Entries must come back in list order, as Name=Telephone pairs.
                Assert.Equal(new[] { "Ada Lovelace=1001", "Alan Turing & Co=2002" },
                             book.Elements("DirectoryEntry").Select(e => e.Element("Name").Value + "=" + e.Element("Telephone").Value));
            }
            finally
            {
                yealink.Stop();
            }
        }
    }
}
