using System;
using System.Linq;

namespace ConciergeApplication
{
    /// <summary>
    /// IP address sorting helper
    /// </summary>
    public class IpAddressSortHelper
    {
        /// <summary>
        /// Converts ip string to a sortable ip string...
        /// <para>For example : 192.168.1.10 will be converted to 192.168.001.010</para>
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static string ToLongIpAddressString(string ip)
        {
            // Padding each octet to three digits makes ordinal string order match numeric order.
            // Non-numeric or empty octets throw FormatException, and a null ip throws.
            string[] ipAddressOctets = ip.Split('.');
            for (int i = 0; i < ipAddressOctets.Length; i++)
                ipAddressOctets[i] = Convert.ToInt32(ipAddressOctets[i]).ToString("000");

            return string.Join(".", ipAddressOctets);
        }
    }
}
