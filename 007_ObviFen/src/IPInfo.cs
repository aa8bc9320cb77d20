using System;
using System.Diagnostics;
using System.Linq;

namespace ObviFen
{
    /// <summary>
    /// A MAC address and the IP address the machine's address table holds for it.
    /// </summary>
    public class IPInfo
    {
        public string MacAddress { get; private set; }
        public string IPAddress { get; private set; }

        /// <summary>
        /// Looks the MAC up in the address table (`arp -a`), whose rows start with the IP address; the
        /// MAC may be written with ':', '-' or no separators.
        /// </summary>
        /// <returns>The entry, or null when the MAC is not in the table.</returns>
        public static IPInfo GetIPInfo(string mac)
        {
            string table;
            using (Process arp = Process.Start(new ProcessStartInfo("arp", "-a") { RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true }))
                table = arp.StandardOutput.ReadToEnd();

            foreach (string line in table.Split('\n'))
            {
                string[] columns = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (columns.Skip(1).Any(column => Plain(column) == Plain(mac)))
                    return new IPInfo { MacAddress = mac, IPAddress = columns[0] };
            }
            return null;
        }

        private static string Plain(string mac)
        {
            return mac.Replace(":", "").Replace("-", "").ToUpperInvariant();
        }
    }
}
