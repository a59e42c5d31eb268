/*
 * Carries a name, number and percent, all kept as strings.
 */
using Newtonsoft.Json;

namespace WCClient.Code.Models
{
    public class ModeOne
    {
        public string name { get; set; }
        public string number { get; set; }
        public string percent { get; set; }

   }
}
