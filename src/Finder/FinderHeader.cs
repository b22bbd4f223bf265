/*
 * Header of a Finder message, serialized under the JSON names given; CustomHeaders is sent as a
 * nested object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelsaRen.Finder
{
    public class FinderHeader
    {
        [JsonProperty("app_version")]
        public string AppVersion { get; set; }

        [JsonProperty("client_ip")]
        public string ClientIp { get; set; }

        [JsonProperty("custom")]
        public JObject CustomHeaders { get; set; }
    }
}
