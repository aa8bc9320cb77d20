/*
 * Static helpers used across the program: window lookups, bit packing, enum description reading,
 * build and network queries, version parsing, and a set of input validators. Each validator shows
 * a modal message box describing the first problem it finds and returns false, so callers only
 * combine booleans and never build messages. The email check and its domain mapper share the
 * static invalid flag. The validator clears it, the mapper sets it during the regex replace, and
 * the validator reads it afterwards, so the three steps must run in that order on one thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using VelraVia.MessageBox;

namespace VelraVia
{
    public static class Helpers
    {
        private readonly static Regex _regexTextNumber = new Regex("[a-zA-Z0-9]+");
        /// <summary>
        /// Matches any non-digit character, so text with no match is all digits or empty.
        /// </summary>
        private readonly static Regex _regex = new Regex("[^0-9]"); //regex that matches disallowed text

        /// <summary>
        /// Set by DomainMapper when a domain cannot be converted, and cleared at the start of each
        /// IsValidEmail call.
        /// </summary>
        private static bool invalid = false;

        /// <summary>
        /// Checks to see if there is a window already open with the given name
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsWindowOpen<T>(string name = "") where T : Window
        {
            try
            {
                // With no name, any open window of type T counts; otherwise Name must match
                // exactly, with case. Any exception, such as when Application.Current is null,
                // gives false.
                return string.IsNullOrEmpty(name)
                   ? Application.Current.Windows.OfType<T>().Any()
                   : Application.Current.Windows.OfType<T>().Any(w => w.Name.Equals(name));
            }
            catch (Exception ex)
            {
            }

            return false;
        }

        /// <summary>
        /// gets a list of windows by name
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        public static IEnumerable<T> GetWindows<T>(string name = "") where T : Window
        {
            // A blank name gives null rather than an empty sequence, so callers must check for
            // null.
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            // Deferred query: the window collection is read again each time the result is
            // enumerated.
            return Application.Current.Windows.OfType<T>().Where(w => w.Name.Equals(name));
        }

        public static byte[] PackBoolsInByteArray(bool[] bools)
        {
            int bitCount = bools.Length;
            // Rounds up to whole bytes: 10 bools give 10 >> 3 = 1, and the 2 leftover bits add one
            // more, so 2 bytes.
            int byteCount = bitCount >> 3;
            if ((bitCount & 7) != 0)
            {
                byteCount++;
            }

            byte[] packed = new byte[byteCount];
            for(int i = 0; i < bools.Length; i++)
            {
                if (bools[i])
                {
                    // Sets bit (i mod 8) of byte (i / 8), least significant bit first; e.g. index
                    // 10 sets bit 2 of packed[1] (value 4).
                    packed[(i >> 3)] |= (byte)(1 << (i & 7));
                }
            }

            return packed;
        }

        public static IEnumerable<string> GetDescriptions(Type type)
        {
            List<string> list = new List<string>();

            // Descriptions come in the order of Enum.GetNames. A member without a Description
            // attribute adds nothing, so the list can be shorter than the member count.
            string[] names = Enum.GetNames(type);
            foreach (string value in names)
            {
                object[] customAttributes = type.GetField(value).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), true);

                foreach (System.ComponentModel.DescriptionAttribute attribute in customAttributes)
                {
                    list.Add(attribute.Description);
                }
            }
            return list;
        }

        public static bool IsDebug()
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(DebuggableAttribute), false);
            // True only when the assembly carries one DebuggableAttribute with the JIT optimizer
            // disabled and JIT tracking enabled.
            if (attributes != null && attributes.Length == 1)
            {
                DebuggableAttribute attribute = attributes[0] as DebuggableAttribute;
                if (attribute.IsJITOptimizerDisabled)
                {
                    return attribute.IsJITTrackingEnabled;
                }
            }
            return false;
        }

        /// <summary>
        /// Appends the error, with its time, the assembly it came from and any extra lines, to
        /// ErrorLog.txt beside the program.
        /// </summary>
        public static void DebugErrorsToLogFile(Assembly assembly, Exception ex, string[] extraExceptions = null)
        {
            // The lock keeps entries written from different threads of this process from
            // interleaving.
            lock (_errorLogLock)
            {
                // Each entry is the timestamp and assembly name, the exception's full text, one
                // line per extra string, then a blank line that separates it from the next entry.
                System.IO.File.AppendAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog.txt"),
                    $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {assembly?.GetName().Name}{Environment.NewLine}{ex}{Environment.NewLine}"
                    + string.Concat((extraExceptions ?? new string[0]).Select(line => line + Environment.NewLine)) + Environment.NewLine);
            }
        }

        /// <summary>
        /// Declared below its use; static initialisation still creates it before any method of the
        /// class runs.
        /// </summary>
        private readonly static object _errorLogLock = new object();

        public static string GetEnumDescription(this Enum value)
        {
            System.ComponentModel.DescriptionAttribute[] attributes = (System.ComponentModel.DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            // Falls back to the member name when the field has no Description attribute.
            if (attributes != null && attributes.Length != 0)
            {
                return attributes[0].Description;
            }
            return value.ToString();
        }

        public static bool ValidateIPv4(string propertyName, string ipString)
        {
            if (string.IsNullOrWhiteSpace(ipString))
            {
                new SoltedexMessageBoxV2("IP Address Formatting Error", $"{propertyName} cannot be empty!", MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }
            string[] octets = ipString.Split('.');
            if (octets.Length != 4)
            {
                new SoltedexMessageBoxV2("IP Address Formatting Error", $"{propertyName} format is not a valid!\r\nExample [192.168.1.100]", MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }
            for(int i = 0; i < octets.Length; i++)
            {
                if(octets[i].Length > 3)
                {
                    new SoltedexMessageBoxV2("IP Address Formatting Error", $"{propertyName} format is not a valid!\r\nExample [192.168.1.100]", MessageBoxOption.OK, 0.8).ShowDialog();
                    return false;
                }
            }
            bool allOctetsAreBytes = octets.All(r => byte.TryParse(r, out _));
            if (!allOctetsAreBytes)
            {
                new SoltedexMessageBoxV2("IP Address Formatting Error", $"{propertyName} requires values between [0 - 255]", MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }

            // Always true at this point.
            return allOctetsAreBytes;
        }

        public static bool ValidateComboBox(string propertyName, int selectedIndex, int indexLimit = 0)
        {
            // A selectedIndex below indexLimit counts as no selection; with the default limit 0,
            // only -1, which a WPF ComboBox reports when nothing is selected, fails.
            if (selectedIndex < indexLimit)
            {
                new SoltedexMessageBoxV2("Drop-down Menu Selection ", $"{propertyName} has no value!", MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }
            return true;
        }

        public static bool ValidateText(string propertyName, string value)
        {
            // Text made only of spaces is refused because of the Trim.
            if (value == null || string.IsNullOrEmpty(value.Trim()))
            {
                new SoltedexMessageBoxV2("Text Formatting Error", $"{propertyName} cannot be empty!", MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }
            return true;
        }

        public static bool ValidateWhiteSpace(string propertyName, string value)
        {
            // Gives the same result as ValidateText, because after Trim, IsNullOrWhiteSpace and
            // IsNullOrEmpty agree.
            if (value == null || string.IsNullOrWhiteSpace(value.Trim()))
            {
                new SoltedexMessageBoxV2("Text Formatting Error", $"{propertyName} cannot be empty!", MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }
            return true;
        }

        public static bool IsPhoneNumber(string propertyName, string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                new SoltedexMessageBoxV2("Phone Number Formatting Error", $"{propertyName} cannot be empty!", MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }
            // Accepts exactly a plus sign followed by nine digits, e.g. +123456789; spaces,
            // separators or a tenth digit fail.
            bool isValid = new Regex("^(\\+[0-9]{9})$").Match(number).Success;
            if (!isValid)
            {
                new SoltedexMessageBoxV2("Phone Number Formatting Error", $"{propertyName} is not in a valid telephone number format!", MessageBoxOption.OK, 0.8).ShowDialog();
                return isValid;
            }
            return isValid;
        }

        /// <summary>
        /// Returns true if a string contains a number
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static bool IsNumber(string propertyName, string number)
        {
            // Allows only whole numbers that Convert.ToInt32 reads, so empty text, "1.2.3" and "--"
            // are refused.
            if (!int.TryParse(number, out _))
            {
                new SoltedexMessageBoxV2("Number Formatting Error", $"{propertyName} is not in a valid numbering format!", MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }
            return true;
        }

        public static bool VerifyLength(string propertyName, string value, int validLength)
        {
            // Needs text that is not blank and has exactly validLength characters. The length is
            // counted on the untrimmed value, so surrounding spaces count toward it.
            if (value == null || string.IsNullOrEmpty(value.Trim()) || value.Length != validLength)
            {
                new SoltedexMessageBoxV2("Insufficient characters", $"{propertyName} requires a length of " + validLength + " characters in order to be valid!", MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }
            return true;
        }

        public static bool IsValidEmail(string propertyName, string strIn)
        {
            // Reset before the replace so a flag left by an earlier call is not reported again.
            invalid = false;

            if (string.IsNullOrEmpty(strIn))
            {
                new SoltedexMessageBoxV2("Email Formatting Error", $"{propertyName} cannot be empty!", MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }
            // Use IdnMapping class to convert Unicode domain names.
            try
            {
                // Rewrites everything after the first @ into its ASCII form through DomainMapper;
                // the 200 ms limit stops the replace on input that takes too long to match.
                strIn = Regex.Replace(strIn, @"(@)(.+)$", DomainMapper, RegexOptions.None, TimeSpan.FromMilliseconds(200));
            }
            catch (RegexMatchTimeoutException)
            {
                new SoltedexMessageBoxV2("Email Formatting Error", $"{propertyName} validation error!", MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }

            // Set by DomainMapper when the domain could not be converted.
            if (invalid)
            {
                new SoltedexMessageBoxV2("Email Formatting Error", $"{propertyName} validation error!", MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }

            // Return true if strIn is in valid e-mail format.
            try
            {
                // The local part is either quoted, or starts and ends with a letter or digit with
                // no two dots in a row. The domain is either a bracketed dotted address or
                // dot-separated labels ending in a label of 2 to 24 letters, digits or hyphens.
                bool isValid = Regex.IsMatch(strIn,
                     @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                     @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
                     RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));

                if (!isValid)
                {
                    new SoltedexMessageBoxV2("Email Formatting Error", $"{propertyName} validation error!", MessageBoxOption.OK, 0.8).ShowDialog();
                }

                return isValid;
            }
            catch (RegexMatchTimeoutException)
            {
                new SoltedexMessageBoxV2("Email Formatting Error", $"{propertyName} validation error!", MessageBoxOption.OK, 0.8).ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Group 1 is the @ and group 2 the domain, and the @ is put back in front of the converted
        /// domain. A domain that cannot be converted is left as it is and flagged through invalid
        /// instead of throwing.
        /// </summary>
        private static string DomainMapper(Match match)
        {
            // IdnMapping class with default property values.
            IdnMapping idn = new IdnMapping();

            string domainName = match.Groups[2].Value;
            try
            {
                domainName = idn.GetAscii(domainName);
            }
            catch (ArgumentException)
            {
                invalid = true;
            }
            return match.Groups[1].Value + domainName;
        }

        /// <summary>
        /// Helper method that determines if the input for
        /// an IP address field is acceptable for the field.
        /// </summary>
        public static bool IsIpAddressTextAllowed(TextBox textBox, string text)
        {
            // Accepts the input only if the box text with it inserted at the caret still parses as
            // a byte. For example, typing 5 after 25 gives 255 and passes, while typing 5 after 26
            // gives 265 and fails.
            bool accept = false;

            if (!_regex.IsMatch(text)) //number is good
            {
                byte proposedValue;

                //replace selected text first
                if (textBox.SelectedText.Length > 0)
                {
                    // Selected text is cleared first so the insert below is checked as a
                    // replacement; the clearing stays even when the input is then refused.
                    textBox.SelectedText = "";
                }

                var result = byte.TryParse(textBox.Text.Insert(
                textBox.CaretIndex, text), out proposedValue);

                if (result)
                {
                    accept = true;
                }
            }
            return accept;
        }

        public static IPAddress GetLocalIPAddress()
        {
            // Returns the first IPv4 address in the list the host name resolves to, in the order
            // DNS gives, and throws when there is none.
            foreach (IPAddress ipAddress in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ipAddress;
                }
            }
            throw new Exception("Local IP Address Not Found!");
        }

        /// <summary>
        /// Gets the local IPv4 addresses of this host
        /// </summary>
        /// <returns></returns>
        public static List<IPAddress> GetLocalIPAddresses()
        {
            // Gives an empty list, not an exception, when no IPv4 address exists.
            List<IPAddress> ipAddresses = new List<IPAddress>();

            foreach (IPAddress ipAddress in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipAddresses.Add(ipAddress);
                }
            }

            return ipAddresses;
        }

        public static Version ParseVersion(string input)
        {
            try
            {
                if (string.IsNullOrEmpty(input))
                {
                    return null;
                }

                // First tries the text before the first underscore as a dotted version, e.g.
                // 1.2.3_beta gives 1.2.3. If that throws, the inner catch retries with
                // colon-separated parts joined after a leading 0, so 4:5 becomes 0.4.5.
                string[] parts = input.Split(new char[1] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (parts != null && parts.Length != 0)
                    {
                        var version = Version.Parse(parts[0]);
                        Console.WriteLine("Converted {0} to {1}.", input, version);
                        return version;
                    }
                }
                catch
                {
                    // An exception thrown by this retry goes to the outer catches, which log it
                    // and lead to null.
                    parts = input.Split(new char[1] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts != null && parts.Length != 0)
                    {
                        var version = Version.Parse($"0.{string.Join(".", parts)}");
                        Console.WriteLine("Converted {0} to {1}.", input, version);
                        return version;
                    }
                }
            }

            catch (ArgumentNullException)
            {
                Console.WriteLine("Error: String to be parsed is null.");
            }
            catch (ArgumentOutOfRangeException)
            {
                Console.WriteLine("Error: Negative value in '{0}'.", input);
            }
            catch (ArgumentException)
            {
                Console.WriteLine("Error: Bad number of components in '{0}'.", input);
            }
            catch (FormatException)
            {
                Console.WriteLine("Error: Non-integer value in '{0}'.", input);
            }
            catch (OverflowException)
            {
                Console.WriteLine("Error: Number out of range in '{0}'.", input);
            }

            // Reached for empty input, when splitting leaves no parts, or after any caught parse
            // error.
            return null;
        }
    }
}
