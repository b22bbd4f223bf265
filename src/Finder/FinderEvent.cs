using Newtonsoft.Json;

namespace BelsaRen.Finder
{
    public class FinderEvent
    {
        [JsonProperty("event")]
        public string EventName { get; set; }

        /// <summary>
        /// The event's parameters as a JSON-encoded string.
        /// </summary>
        [JsonProperty("params")]
        public string Params { get; set; }

        /// <summary>
        /// Unix milliseconds when the event was made.
        /// </summary>
        [JsonProperty("local_time_ms")]
        public long LocalTimeMs { get; set; }
    }
}
