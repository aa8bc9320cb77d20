/*
 * Row type for the directory's Groups set: an ID and text.
 */
namespace ConciergeDatabase.v2.Directory {
    public class Group
    {
        public int GroupID { get; set; }
        public string Groups { get; set; }
    }
}
