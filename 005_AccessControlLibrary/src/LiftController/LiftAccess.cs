/*
 * Plain data classes for lift access: LiftAccess ties a group and controller to a byte-array
 * access level, and LiftAccessGroup links to an access group.
 */
namespace AccessControlLibrary.LiftController
{
    public class LiftAccess
    {
        public int AuthorisedLiftAccessID { get; set; }
        public int LiftAccessGroupID { get; set; }
        public int LiftControllerID { get; set; }
        public byte[] AccessLevel { get; set; }
        public string Description { get; set; }
    }

    public class LiftAccessGroup
    {
        public int LiftAccessGroupID { get; set; }
        public int AccessGroupID { get; set; }
        public string Group { get; set; }
    }
}
