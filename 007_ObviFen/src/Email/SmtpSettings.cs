using System.Runtime.Serialization;

namespace ObviFen.Email
{
    /// <summary>
    /// The mail server settings. The members are static, so the instance the settings file is read
    /// into (ToObject&lt;SmtpSettings&gt;) and SmtpSettings.EmailUserName are one set of values;
    /// [DataMember] lets Json.NET read and write them on that instance.
    /// </summary>
    [DataContract]
    public class SmtpSettings
    {
        /// <summary>SMTP server host name or address.</summary>
        [DataMember]
        public static string EmailServer { get; set; }

        /// <summary>SMTP server port.</summary>
        [DataMember]
        public static int EmailPort { get; set; } = 25;

        /// <summary>Login name, also the sender of the mails.</summary>
        [DataMember]
        public static string EmailUserName { get; set; }

        /// <summary>Login password.</summary>
        [DataMember]
        public static string EmailPassword { get; set; }
    }
}
