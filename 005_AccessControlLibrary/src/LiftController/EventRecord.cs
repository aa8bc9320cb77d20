/*
 * Holds one lift-controller event row: the controller, floor, reader and card involved, an event
 * ID and its time.
 */
using System;

namespace AccessControlLibrary.LiftController
{
    public class EventRecord
    {

        public int EventRecordID { get; set; }
        public int LiftControllerID { get; set; }
        public int FloorID { get; set; }
        public int Reader { get; set; }
        public int CardNumber { get; set; }
        public int EventID { get; set; }
        public DateTime Time { get; set; }
    }
}
