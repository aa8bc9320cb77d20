using ConciergeDatabase.v2.Directory;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ConciergeDeskPhone
{
    /// <summary>
    /// The residents as the desk handset's remote phonebook, in Yealink's phonebook XML: one entry
    /// per resident, named by the resident and dialled by their SIP extension.
    /// </summary>
    public static class Directory
    {
        private static volatile string _phoneBook = Build(new List<ResidentData>());

        /// <summary>
        /// The phonebook Yealink serves to the handset.
        /// </summary>
        internal static string PhoneBook { get { return _phoneBook; } }

        public static void UpdatePhoneBook(List<ResidentData> residents)
        {
            _phoneBook = Build(residents);
        }

        private static string Build(List<ResidentData> residents)
        {
            var phoneBook = new XElement("YealinkIPPhoneDirectory",
                residents.Select(r => new XElement("DirectoryEntry",
                    new XElement("Name", (r._resident.Firstname + " " + r._resident.Surname).Trim()),
                    new XElement("Telephone", r._network.SipExtention))));

            return new XDeclaration("1.0", "utf-8", null) + "\n" + phoneBook;
        }
    }
}
