/*
 * Holds one outgoing frame's bytes with a label; Response stays null until it is set, since
 * neither constructor assigns it.
 */
namespace AccessControlLibrary.Common
{
    public class Payload
    {
        public Payload()
        {

        }
        public Payload(byte[] Data, string Description)
        {
            this.Data = Data;
            this.Description = Description;
        }
        public string Description {get;set;}
        public byte[] Data { get; set; }
        public Frame Response { get; set; }
    }
}
