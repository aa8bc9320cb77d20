namespace ConciergeApplication
{
    public static class Enums
    {
        /// <summary>
        /// The bit of Layout.DirectoryDisplay that shows each part of a resident's address.
        /// </summary>
        public enum DirectoryDisplay
        {
            Room = 0,
            Floor = 1,
            Building = 2,
            Site = 3,
            Door = 4
        }
    }
}
