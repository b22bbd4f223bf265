using System.Collections.Generic;
using Newtonsoft.Json;

namespace BelsaRen.Finder
{
    /// <summary>
    /// The body of one request to the Finder HTTP API.
    /// </summary>
    public class FinderMessage
    {
        [JsonProperty("user")]
        public FinderUser User { get; set; }

        [JsonProperty("header")]
        public FinderHeader Header { get; set; }

        [JsonProperty("events")]
        public List<FinderEvent> Events { get; set; }
    }
}
