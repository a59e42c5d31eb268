/*
 * Holds an openid, avatar and nickname as plain string properties.
 */
using Newtonsoft.Json;

namespace WCClient.Code.Models
{
    public class Reviewers
    {

        public string openid { get; set; }
        public string avatar { get; set; }
        public string nickname { get; set; }
 
    }
}
