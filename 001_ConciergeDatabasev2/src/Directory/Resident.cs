/*
 * Resident record; RoomID and GroupID are nullable, so a resident can exist without any room or
 * group assignment.
 */
namespace ConciergeDatabase.v2.Directory {
    using System;
    
    public class Resident {
        public int ResidentID { get; set; }
        public string Firstname { get; set; }
        public string Surname { get; set; }
        public Nullable<int> RoomID { get; set; }
        public Nullable<int> GroupID { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
    }
}
