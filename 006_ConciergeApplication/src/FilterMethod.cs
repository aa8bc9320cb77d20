namespace ConciergeApplication
{
    /// <summary>
    /// How the room-control and messaging lists select residents: none, one at a time, all, or
    /// those of one building. The filter boxes hold these names.
    /// </summary>
    public enum FilterMethod
    {
        None,
        Individual,
        All,
        Building
    }
}
