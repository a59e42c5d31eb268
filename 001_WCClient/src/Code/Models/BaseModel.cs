/*
 * Plain data holder for a numeric code and an error string.
 */
using Newtonsoft.Json;

namespace WCClient.Code.Models
{
    public class BaseModel
    {
        public int code { get; set; }
        public string error { get; set; }
    }
}
