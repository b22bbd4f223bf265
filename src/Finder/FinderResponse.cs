/*
 * The Finder API's answer body, read for its message field, such as success.
 */
using Newtonsoft.Json;

namespace BelsaRen.Finder
{
    public class FinderResponse
    {
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
