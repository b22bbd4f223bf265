using System.Net;

namespace BelsaRen.Utils
{
    /// <summary>
    /// Downloads the desktop client's installer; the window uses only WebClient's own members.
    /// </summary>
    public class InstallerWebClient : WebClient
    {
    }
}
