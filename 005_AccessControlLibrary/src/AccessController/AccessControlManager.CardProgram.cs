using System;
using System.Collections.Generic;
using System.Linq;

namespace AccessControlLibrary.AccessController
{
    public static partial class AccessControlManager
    {
        /// <summary>
        /// One entry per enabled, unexpired card and door-access row of the card's access group,
        /// with the card holder's name and PIN. A card without an access group gives no entry.
        /// </summary>
        private static List<CardsToProgram> CardProgram()
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            DateTime now = DateTime.Now;
            var cards = (from v in dbc.Cards where v.Enabled && v.ExpiryDate > now select v).ToList();
            var users = dbc.UserAccesses.ToList();
            var access = dbc.DoorAccesses.ToList();
            return (from c in cards
                    join u in users on c.UserID equals u.UserID
                    join a in access on c.AccessGroupID equals (int?)a.AccessGroupID
                    select new CardsToProgram
                    {
                        Name = u.Firstname + " " + u.Surname,
                        AccessGroupID = a.AccessGroupID,
                        AccessLevel = a.AccessLevel.ToArray(),
                        ControllerID = a.ControllerID,
                        CardNumber = c.CardNumber,
                        PIN = u.PIN,
                        ExpiryDate = c.ExpiryDate
                    }).ToList();
        }
    }
}
