using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using static VelraVia.Helpers;

namespace ObviFen.Email
{
    /// <summary>
    /// Queues mails and sends them over SMTP with the server, port and login of SmtpSettings.
    /// </summary>
    public class MailSender
    {
        private readonly List<(string From, string To, string Subject, string Body)> _emails = new List<(string From, string To, string Subject, string Body)>();

        /// <summary>
        /// Queues one mail; its body is HTML.
        /// </summary>
        public void BuildEmail(string from, string to, string subject, string body)
        {
            _emails.Add((from, to, subject, body));
        }

        /// <summary>
        /// Sends every queued mail, then clears the queue. A mail that fails is logged.
        /// </summary>
        public void SendEmails()
        {
            using (SmtpClient client = new SmtpClient(SmtpSettings.EmailServer, SmtpSettings.EmailPort) { Credentials = new NetworkCredential(SmtpSettings.EmailUserName, SmtpSettings.EmailPassword) })
            {
                foreach (var email in _emails)
                {
                    try
                    {
                        client.Send(new MailMessage(email.From, email.To, email.Subject, email.Body) { IsBodyHtml = true });
                    }
                    catch (Exception ex)
                    {
                        DebugErrorsToLogFile(MethodBase.GetCurrentMethod().Module.Assembly, ex);
                    }
                }
            }
            _emails.Clear();
        }
    }
}
