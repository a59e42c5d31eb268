/*
 * Holds two long totals and a flow label as settable properties.
 */
using Newtonsoft.Json;

namespace WCClient.Code.Models
{
    public class FlowContributions
    {

        public long all_sum { get; set; }
        public long fans_sum { get; set; }
        public string flow { get; set; }
    }
}
