// Stand-in for the Ozeki VoIP SDK, which is not served: its licence and its exception.
using System;

namespace Ozeki.Common
{
    /// <summary>
    /// The SDK's licence. The stand-in accepts no key, so the SDK stays unlicensed whatever is
    /// set.
    /// </summary>
    public sealed class LicenseManager
    {
        private static readonly LicenseManager _instance = new LicenseManager();

        private LicenseManager()
        {
        }

        public static LicenseManager Instance { get { return _instance; } }

        /// <summary>
        /// Takes the licence name and key and keeps neither.
        /// </summary>
        public void SetLicense(string licenseName, string licenseKey)
        {
        }
    }

    /// <summary>
    /// Raised by the SDK when it cannot do what it was asked, for example bind a line's port.
    /// </summary>
    public class SDKException : Exception
    {
        public SDKException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
