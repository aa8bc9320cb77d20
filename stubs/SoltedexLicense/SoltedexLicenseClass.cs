// Stand-in for the Soltedex licence library, which is not served. There is no licence server to
// ask, so every check refuses: the program keeps its activation overlay and unlocks nothing.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SoltedexLicense
{
    /// <summary>
    /// The states a licence check can end in.
    /// </summary>
    public enum LicenseStatus
    {
        Unchecked,
        Valid,
        NotActivated
    }

    /// <summary>
    /// Licence of one application and package, refused on every check.
    /// </summary>
    public class SoltedexLicenseClass : IDisposable
    {
        /// <summary>
        /// Raised after each check with the status it ended in.
        /// </summary>
        public event EventHandler<LicenseStatus> LicenseStatusChanged;

        /// <summary>
        /// The application, its id and the package asked for; with no server to ask, none of
        /// them changes the answer.
        /// </summary>
        public SoltedexLicenseClass(Assembly assembly, string appId, string package)
        {
        }

        public LicenseStatus LicenseStatus { get; private set; } = LicenseStatus.Unchecked;

        /// <summary>
        /// The package a valid licence grants; null while no licence is held.
        /// </summary>
        public string SoftwarePackage { get; private set; }

        /// <summary>
        /// The feature flags a valid licence grants; null while no licence is held.
        /// </summary>
        public Dictionary<string, bool> SoftwareFeatures { get; private set; }

        /// <summary>
        /// Checks the licence, with the given key or (null) the stored one. No licence server
        /// answers this stand-in, so the check always ends NotActivated and grants nothing.
        /// </summary>
        public void CheckLicense(string licenseKey)
        {
            SoftwarePackage = null;
            SoftwareFeatures = null;
            LicenseStatus = LicenseStatus.NotActivated;
            LicenseStatusChanged?.Invoke(this, LicenseStatus);
        }

        public void Dispose()
        {
            LicenseStatusChanged = null;
        }
    }
}
