/*
 * Declares platform calls: OpenWaze with a URL, tracking authorization, an ad id.
 */
namespace ZenmeLia.Interface
{
    public interface IUtility
    {
        void OpenWaze(string url);
        bool CheckAndRequestTrackingAuthorization();
        string GetAdId();
    }
}
