/*
 * The user part of a Finder message; its one field is sent as user_unique_id.
 */
using Newtonsoft.Json;

namespace BelsaRen.Finder
{
    public class FinderUser
    {
        public FinderUser(string userUniqueId)
        {
            UserUniqueId = userUniqueId;
        }

        [JsonProperty("user_unique_id")]
        public string UserUniqueId { get; set; }
    }
}
