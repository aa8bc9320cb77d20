/*
 * Two door contact states: closed is zero and open is one.
 */
namespace AccessControlLibrary.AccessController.Depricated
{
    public enum DoorContactEnum
    {
        Closed = 0x00,
        Open = 0x01,
    }
}
