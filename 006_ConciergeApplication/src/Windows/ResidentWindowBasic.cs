namespace ConciergeApplication.Windows
{
    /// <summary>
    /// Manage Directory: ResidentWindowV3 with advanced off, so it adds, edits and removes
    /// residents with their name, contact, group and room only.
    /// </summary>
    public class ResidentWindowBasic : ResidentWindowV3
    {
        public ResidentWindowBasic() : base(false)
        {
            Title = "Manage Directory";
            Height = 600;
        }
    }
}
