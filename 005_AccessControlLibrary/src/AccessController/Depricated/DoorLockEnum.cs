/*
 * Two door lock states: locked is zero and unlocked is one.
 */
namespace AccessControlLibrary.AccessController.Depricated
{
    public enum DoorLockEnum
    {
        Locked = 0x00,
        Unlocked = 0x01,
    }
}
