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
    }
}
