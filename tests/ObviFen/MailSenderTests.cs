/*
 * Checks that mails queued on MailSender go out through the server and login read from the
 * SmtpSettings section, using an SmtpPeer as the server, and that a second SendEmails call sends
 * nothing more.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using ObviFen.Email;
using Xunit;

namespace Concierge.Tests.ObviFen
{
    /// <summary>
    /// Test classes in one xUnit collection never run in parallel with each other.
    /// </summary>
    [Collection("Settings file")]
    public class MailSenderTests
    {
        [Fact]
        public void SendEmails_SendsTheQueueWithTheSettingsFileServerAndLoginThenClearsIt()
        {
            using (SmtpPeer peer = new SmtpPeer())
            {
                // The settings file's section, read the way AlarmControl.Parse reads it.
                JObject settings = JObject.Parse("{ \"SmtpSettings\": { \"EmailServer\": \"127.0.0.1\", \"EmailPort\": " + peer.Port
                    + ", \"EmailUserName\": \"desk@example.com\", \"EmailPassword\": \"mail-secret\" } }");
                // The returned object is discarded, and the lines below read SmtpSettings through
                // static members, so the test counts on this call having filled those members.
                settings["SmtpSettings"].ToObject<SmtpSettings>();

                MailSender sender = new MailSender();
                sender.BuildEmail(SmtpSettings.EmailUserName, "first@example.com", "Fire Alarm", "<p>Fire in 101</p>");
                sender.BuildEmail(SmtpSettings.EmailUserName, "second@example.com", "Daily summary", "<p>All well</p>");
                sender.SendEmails();
                // Two mails were queued, so a count of 2 below means this second call found the
                // queue empty and resent nothing.
                sender.SendEmails();

                Assert.Equal(2, peer.Mails.Count);
                Assert.Contains("desk@example.com:mail-secret", peer.Logins);
                Assert.Contains(peer.Mails, m => m.Contains("To: first@example.com") && m.Contains("Subject: Fire Alarm") && m.Contains("Fire in 101"));
                Assert.Contains(peer.Mails, m => m.Contains("To: second@example.com") && m.Contains("Subject: Daily summary"));
                Assert.All(peer.Mails, m => Assert.Contains("From: desk@example.com", m));
            }
        }
    }
}
