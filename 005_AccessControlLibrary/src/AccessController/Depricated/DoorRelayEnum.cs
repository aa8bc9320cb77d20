/*
 * Relay states where activated is zero and deactivated is one, with Active and Inactive as
 * aliases.
 */
namespace AccessControlLibrary.AccessController.Depricated
{
    public enum DoorRelayEnum
    {
        RelayActivated = 0x00,
        RelayDeactivated = 0x01,
        // Names the heartbeat parser uses.
        Active = RelayActivated,
        Inactive = RelayDeactivated,
    }
}
