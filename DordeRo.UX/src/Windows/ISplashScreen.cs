/*
 * A splash screen receives progress messages, a version string and a load-complete signal.
 */
namespace DordeRo.UX.Windows
{
    public interface ISplashScreen
    {
        void AddMessage(string message);
        void SetVersion(string version);
        void LoadComplete();
    }
}
