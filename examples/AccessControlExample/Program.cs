/*
 * Main calls Global.SetConnectionString first and touches AccessControlManager only once that
 * reports Success. It then builds the sample data in order: the area, a controller found by
 * address or else added, its doors moved into the area, and a user with one card. Last, it prints
 * every area, controller and user the manager lists. The process exits with 0, or 1 when set-up
 * fails.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AccessControlLibrary;
using AccessControlLibrary.AccessController;

namespace AccessControlExample
{
    /// <summary>
    /// Points the library at a SQL Server (the first argument, else the stand-in on 127.0.0.1,1433),
    /// adds an area, a two-door controller in it and a user with a card, and prints what the
    /// manager lists back.
    /// </summary>
    internal static class Program
    {
        private static async Task<int> Main(string[] args)
        {
            // Only the first argument is read; any further arguments are ignored.
            string connectionString = args.Length > 0 ? args[0] : "Data Source=127.0.0.1,1433;User ID=sa;Password=concierge";
            Global.Status status = await Global.SetConnectionString(connectionString);
            Console.WriteLine("Set-up: {0}", status);
            if (status != Global.Status.Success)
            {
                return 1;
            }

            Area area = AccessControlManager.AddArea("Reception");
            IPEndPoint network = new IPEndPoint(IPAddress.Loopback, 4370);
            Controller controller = AccessControlManager.ListControllers().FirstOrDefault(c => c.IpAddress == network.Address.ToString())
                ?? AccessControlManager.AddController("Reception doors", network, 0, 2, "EXAMPLE-1");
            foreach (Door door in AccessControlManager.ListDoorsByController(controller.ControllerID))
            {
                // Each door must be saved with UpdateDoor; changing AreaID on the listed object
                // alone is not enough.
                door.AreaID = area.AreaID;
                AccessControlManager.UpdateDoor(door);
            }
            UserAccess user = AccessControlManager.AddUserAccess(new UserAccess { Firstname = "Alex", Surname = "Porter", Enabled = true, PIN = "2468" });
            // Random.Next excludes its upper bound, so the card number falls in 1 to 16777215 (1
            // << 24 is 16777216). The card expires one year from today's midnight.
            AccessControlManager.AddCard(new Random().Next(1, 1 << 24), DateTime.Today.AddYears(1), user.UserID, 1);

            foreach (Area a in AccessControlManager.ListAreas())
            {
                Console.WriteLine("Area {0}: {1}, doors: {2}", a.AreaID, a.Description,
                    string.Join(", ", AccessControlManager.ListDoorsByArea(a.AreaID).Select(d => d.Description)));
            }
            foreach (Controller c in AccessControlManager.ListControllers())
            {
                // The time zone count filters the full ListTimeZones result by ControllerID, once
                // per controller.
                Console.WriteLine("Controller {0}: {1} at {2}:{3}, {4} doors, {5} time zones", c.ControllerID, c.Description, c.IpAddress, c.Port,
                    AccessControlManager.ListDoorsByController(c.ControllerID).Count, AccessControlManager.ListTimeZones().Count(z => z.ControllerID == c.ControllerID));
            }
            foreach (UserAccess u in AccessControlManager.ListUserAccess())
            {
                Console.WriteLine("User {0}: {1} {2}, cards: {3}", u.UserID, u.Firstname, u.Surname,
                    string.Join(", ", AccessControlManager.ListCardsByUser(u.UserID).Select(k => k.CardNumber + " until " + k.ExpiryDate.ToShortDateString())));
            }
            return 0;
        }
    }
}
