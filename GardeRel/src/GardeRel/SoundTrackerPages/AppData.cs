namespace GardeRel.SoundTrackerPages
{
    /// <summary>
    /// One application of the game list: an exe added by the user or through the service
    /// (ExeName), or an installed application (UninstallId). Two entries are the same application
    /// when their display names match.
    /// </summary>
    public class AppData
    {
        public string DisplayName { get; set; }

        public string ExeName { get; set; }

        public string UninstallId { get; set; }

        /// <summary>
        /// Enabled by the user for the overlay.
        /// </summary>
        public bool State { get; set; }

        /// <summary>
        /// Certified by the service.
        /// </summary>
        public bool Compatibility { get; set; }

        public bool _Init { get; set; }

        public override bool Equals(object obj)
        {
            AppData other = obj as AppData;
            return other != null && other.DisplayName == DisplayName;
        }

        public override int GetHashCode()
        {
            return DisplayName != null ? DisplayName.GetHashCode() : 0;
        }
    }
}
