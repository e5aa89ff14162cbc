// Stand-in for Swashbuckle 4's Swashbuckle.Swagger.Info (package not served): the API information of
// the resource listing.
using Newtonsoft.Json;

namespace Swashbuckle.Swagger
{
    public class Info
    {
        [JsonProperty("title")]
        public string Title { get; set; }
    }
}
