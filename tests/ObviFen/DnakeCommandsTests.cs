/*
 * Tests the panel commands against an HttpListener that plays an entry panel. OpenV972FrontPanel
 * must send the unlock request to the control path and return text starting with "OK" only when
 * the Basic login matches. DnakeMessageProtocol must wrap text in the exact body the monitors
 * expect.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObviFen;
using Xunit;

namespace Concierge.Tests.ObviFen
{
    public class DnakeCommandsTests
    {
        [Theory]
        [InlineData("panel-secret", "OK")]
        [InlineData("wrong", "Error - ")]
        public async Task OpenV972FrontPanel_GivesOkOnlyWhenThePanelUnlocks(string password, string expected)
        {
            // Plays the entry panel: Basic login admin/panel-secret, then the panel's unlock answer.
            int port = Peers.FreePort();
            HttpListener panel = new HttpListener();
            panel.Prefixes.Add($"http://127.0.0.1:{port}/");
            panel.Start();
            string path = null;
            // The panel loop answers each request until Close makes GetContext throw, which ends
            // the thread quietly. A wrong or absent login gets a 401 with a Basic challenge and an
            // empty body, and the right one gets the unlock answer.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = panel.GetContext();
                        // The last request's path is kept, so the unlock path is checked even when
                        // the login was refused.
                        path = context.Request.Url.PathAndQuery;
                        byte[] body = Encoding.ASCII.GetBytes("<sys>\n\t<result>0</result>\n\t<err>OK</err>\n</sys>\n");
                        if (context.Request.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:panel-secret")))
                        {
                            context.Response.StatusCode = 401;
                            context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"panel\"");
                            body = new byte[0];
                        }
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // The panel was closed.
                }
            }) { IsBackground = true }.Start();

            string result = await new DnakeCommands().OpenV972FrontPanel($"127.0.0.1:{port}", new NetworkCredential("admin", password));
            panel.Close();

            // With the wrong password, the result starts with "Error - ". The path is asserted in
            // both cases.
            Assert.StartsWith(expected, result);
            Assert.Equal("/cgi-bin/ext/control.cgi?op=unlock", path);
        }

        [Fact]
        public void DnakeMessageProtocol_WrapsTheTextInTheMonitorsMessageBody()
        {
            Assert.Equal("<params><event_url>/msg/push/text</event_url><seq>47</seq><type>0</type><utf8>1</utf8><data><ipAddress>127.0.0.1</ipAddress>Parcel at the desk</data></params>",
                DnakeCommands.DnakeMessageProtocol("<ipAddress>127.0.0.1</ipAddress>Parcel at the desk"));
        }
    }
}
