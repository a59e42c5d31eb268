/*
 * Holds one dated row of numeric metrics, with two date strings and a sequence number.
 */
using Newtonsoft.Json;

namespace WCClient.Code.Models
{
    public class HomeItem
    {
        public string date { get; set; }
        public string date2 { get; set; }

        /// <summary>
        /// Metrics are doubles, so fractional values are kept.
        /// </summary>
        public double uv { get; set; }
        public double pv { get; set; }
        public double lpv { get; set; }
        public double dpv { get; set; }
        public double tpv { get; set; }
        public double apv { get; set; }

        public int seq { get; set; }

    }
}
