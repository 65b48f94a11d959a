namespace DordeRo.Domain.Data
{
    /// <summary>
    /// Application-wide settings kept between sessions; every member is a plain value with no
    /// checks.
    /// </summary>
    public class AppConfig
    {
        public bool IsDarkMode { get; set; }
        public string LoggedInUser { get; set; }
        public string PermissionTags { get; set; }
        public int MaxPortfolioSize { get; set; }
        /// <summary>
        /// Root address of the DordeRo login and versions server; without it no login is made.
        /// </summary>
        public string DSAPIAddress { get; set; }
    }
}
